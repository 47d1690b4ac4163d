/*
 * Runs a paid-zone entry in two ways. The first Sell decides the entry through
 * DecidePaidZoneEnter, marks it as a warranty visit or not, and books it through SellPaidZoneEnter
 * on the caller's stack without committing anything. The second Sell hands both deciding and
 * booking to another Decide overload and commits only a stack it did not receive from the caller.
 */
using System;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Composite.Stirrup.Determination.Helpers;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ServicePoints.Base;


namespace Belvinix.Core.Composite.Stirrup.AllInOne
{
	public class FullPaidZoneEnter
	{
		public static PaidZoneDecideResult Sell(ServicePoint servicePoint, SuperAccount client, PaidZone zone, SuperAccount discountSource, DateTime operationTime, bool isOffline, Geography place, ref TransactionStack ts) 
		{
			// With no separate discount source, the client's own discounts are used.
			discountSource = discountSource ?? client;
			var result = DecidePaidZoneEnter.Decide(servicePoint, client, zone, discountSource, operationTime, isOffline, false, (Geography)null, 0, 0);

			// A warranty visit needs an expected stay and a visit that runs past the time
			// abonements pay for. For example, 10:00 plus 90 minutes ends at 11:30, which is past
			// a paid end of 11:00. With no paid end the default is operationTime, so any positive
			// duration counts.
			var isWarrantyVisit = (zone.ExpectedTimeInZoneMinutes > 0) &&
				(operationTime.AddMinutes((double)result.VisitDuration) > result.AbonementPayedEnd.GetValueOrDefault(operationTime));

			SellPaidZoneEnter.Sell(servicePoint, client, zone, result, result.PriceStack.Amount, isWarrantyVisit, operationTime, isOffline, place, ref ts, result.AttendantAmount);
			// The stack that SellPaidZoneEnter filled is handed back on the result.
			result.TransactionStack = ts;
			return result;
		}

		public static PaidZoneDecideResult Sell(ServicePoint sp, SuperAccount client, DateTime inPassTime, bool isOffline, Geography geography, int placeId, int activityId, PaidZone zone, TransactionStack transactionStack = null, bool isThrowTerminateException=true)
		{
			var result = DecidePaidZoneEnter.Decide(sp, client, inPassTime, isOffline, geography, placeId, activityId, zone, transactionStack, isThrowTerminateException);
			var ts = result.TransactionStack;
			// A stack passed in by the caller stays open for the caller to commit.
			if (transactionStack == null && ts != null)
			{
				TransactionController.ProvideTransaction(ts, false);
			}
			return result;
		}
	}
}
