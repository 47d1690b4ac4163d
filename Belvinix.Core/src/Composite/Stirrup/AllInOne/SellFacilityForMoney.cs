/*
 * Sells a facility paid for with the client's money. Decide prices and books it on the stack and
 * reports whether a pass should be counted. The pass count is then incremented if so, the place is
 * stamped, and the transaction is committed only when this call created the stack. The short
 * overload fixes the policy for a shortfall and the duration.
 */
using System;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.MeansOfPay;
using Belvinix.Common;

namespace Belvinix.Core.Composite.Stirrup.AllInOne
{
	public class SellFacilityForMoney
	{
		/// <summary>
		/// Uses FailIfNotEnough and a zero TimeSpan, so a client without enough money gets no
		/// partial sale.
		/// </summary>
		public static IndicationInfo Sell(ServicePoint servicePoint, SuperAccount client, Facility spFacility,
			Money clientMoney, DateTime operationTime, bool isOffline, Geography place, ref TransactionStack stack) 
		{
			return Sell(servicePoint, client, spFacility, clientMoney, operationTime, isOffline, place, MoneyNotEnoughPolitics.FailIfNotEnough, new TimeSpan(),ref stack);
		}
	
		public static IndicationInfo Sell(ServicePoint servicePoint, SuperAccount client,
			Facility spFacility, Money clientMoney, DateTime operationTime, bool isOffline, 
			Geography place, MoneyNotEnoughPolitics moneyPolitics, TimeSpan duration, ref TransactionStack stack) 
		{
			// This is recorded before Decide, because Decide may replace a null stack through ref.
			bool isOpenTransaction = stack == null;
			bool isProvideIncrementPasses;
			var result = DecideFacilityForMoney.Decide(servicePoint, client, spFacility, clientMoney, operationTime, isOffline,
				moneyPolitics, duration, ref stack, out isProvideIncrementPasses, false);
			// Decide sets this out flag, and only when it is true is a pass counted against the
			// money stock.
			if (isProvideIncrementPasses)
			{
				IncrementPasses.DoIncrementPasses(clientMoney, operationTime);
			}
			stack.CurrentPlace = place;
			if (isOpenTransaction)
			{
				// A stack supplied by the caller is left open, so the caller can add more
				// operations before committing.
				TransactionController.ProvideTransaction(stack);
			}
			return result;
		}
	}
}
