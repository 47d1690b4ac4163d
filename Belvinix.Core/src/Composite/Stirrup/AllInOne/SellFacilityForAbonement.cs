/*
 * Uses one abonement pass on a facility. It decides and books the sale through
 * DecideFacilityForAbonement, adds one to the abonement's pass count, stamps the place on the
 * stack, and commits only a transaction it opened itself. It then returns the display indication
 * for the abonement.
 */
using System;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.Composite.Stirrup.AllInOne
{
	public class SellFacilityForAbonement
	{
		public static IndicationInfo Sell(ServicePoint servicePoint, SuperAccount client, Facility spFacility, Abonement abonement, DateTime operationTime, bool isOffline, Geography place, ref TransactionStack stack) 
		{
			// A null stack at this point means this call owns the transaction and must commit it.
			bool isOpenTransaction = stack == null;
			var result = DecideFacilityForAbonement.Decide(servicePoint, client, spFacility, abonement, operationTime, isOffline, false, ref stack);
			IncrementPasses.DoIncrementPasses(abonement, operationTime);
			// Decide receives the stack by ref and must leave it non-null, because it is
			// dereferenced here.
			stack.CurrentPlace = place;
			if (isOpenTransaction)
			{
				TransactionController.ProvideTransaction(stack);
			}
			// The returned indication is built from the abonement itself, with zero amounts, and
			// replaces the one that Decide returned.
			result = WriteToDisplayActivity.WriteToDisplay(operationTime, abonement, null, decimal.Zero, decimal.Zero);
			return result;
		}
	}
}
