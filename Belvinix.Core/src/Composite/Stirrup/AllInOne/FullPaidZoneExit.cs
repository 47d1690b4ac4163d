/*
 * Prices a client's exit from a paid zone and records the sale in a transaction stack. The first
 * overload decides the price and splits it between bonus and money. It then writes the sale into
 * the caller's stack and returns it uncommitted. The second overload leaves the whole decision and
 * sale to the decide step. It commits the stack only when it owns it.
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
using Belvinix.Core.MeansOfPay.ServicePointActivities;

namespace Belvinix.Core.Composite.Stirrup.AllInOne
{
	public class FullPaidZoneExit
	{
		/// <summary>
		/// Decides the exit price, then splits it between bonus and money before selling. The stack
		/// is returned uncommitted.
		/// </summary>
		public static PaidZoneDecideResult Sell(ServicePoint sp, SuperAccount client, SuperAccount discountSource, PaidZone zone, bool failIfNotEnoughMoneyOnDecide, DateTime operationTime, bool isOffline,
			Geography geography, ref TransactionStack ts, bool expectClose)
		{
			// The decision runs with a null geography and zero place and activity. The geography
			// argument is used only by the sale step below.
			var result = DecidePaidZoneExit.Decide(sp, client, zone, discountSource, operationTime, isOffline, failIfNotEnoughMoneyOnDecide, (Geography)null, 0, 0, expectClose);
			decimal amountToPay = result.PriceStack.Amount;
			// Splits the decided amount into bonus and money shares, with both extra amounts set
			// to zero.
			CalculateMixPayResult mix = MixPayControllerActivity.CalculateMixPay(operationTime, sp, client, zone, amountToPay, decimal.Zero, decimal.Zero, null);

			// Zero means no place or activity is involved.
			int placeId = 0;
			int activityId = 0;
			SellPaidZoneExit.Sell(ref ts, sp, client, zone, result, discountSource, mix.CanAddBonus, mix.BonusAmountToAdd, mix.BonusAmountToPay, zone.MoneyPolitics, mix.MoneyAmountToPay, operationTime, isOffline, geography, result.AttendantAmount, placeId, activityId, null, expectClose);
			// The stack is returned both through the ref parameter and on the result.
			result.TransactionStack = ts;
			return result;
		}

		/// <summary>
		/// Commits only when no external stack was supplied and a transaction was produced.
		/// </summary>
		public static PaidZoneDecideResult Sell(ServicePoint sp, SuperAccount client, PaidZone zone, DateTime operationTime, bool isOffline, Geography geography, int placeId, int activityId, TransactionStack externalTstack = null, bool isThrowTerminateException=true, bool expectClose = false)
		{
			var result = DecidePaidZoneExit.Decide(sp, client, zone, operationTime, isOffline, geography, placeId, activityId,true, externalTstack, isThrowTerminateException, (IDecideExitTransactionMaker)null, (IDecideExitValidator)null, expectClose);
			var ts = result.TransactionStack;
			// A caller who supplies a stack must commit it. A null stack means nothing was
			// produced, so nothing is committed.
			if (externalTstack == null && ts != null)
			{
				TransactionController.ProvideTransaction(ts,false);
			}
			return result;
		}
	}
}
