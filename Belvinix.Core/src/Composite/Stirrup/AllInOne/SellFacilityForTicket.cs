/*
 * Sells a facility against a count ticket, in the same order as the abonement sale: decide and
 * book, count the pass, stamp the place, then commit only a stack created here. The value returned
 * is the display indication for the ticket, with zero amounts.
 */
using System;
using Belvinix.Core.Composite.Stirrup.Determination;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.Composite.Stirrup.AllInOne
{
	public class SellFacilityForTicket
	{
		public static IndicationInfo Sell(ServicePoint servicePoint,
			SuperAccount client, Facility facility, CountTicket ticket, DateTime operationTime, bool isOffline, Geography place, ref TransactionStack transactionStack) 
		{
			// This must be read before Decide, which fills a null stack through ref.
			bool isOpenTransaction = transactionStack == null;
			var operation = DecideFacilityForTicket.Decide(servicePoint, client, facility, ticket, operationTime, isOffline, false, ref transactionStack);
			// The pass is counted whenever the sale succeeds, because Decide throws on failure.
			IncrementPasses.DoIncrementPasses(ticket, operationTime);
			transactionStack.CurrentPlace = place;
			if (isOpenTransaction)
			{
				TransactionController.ProvideTransaction(transactionStack);
			}
			// The indication shown is built from the ticket and replaces the result of
			// RegisterTicketMove.
			operation = WriteToDisplayActivity.WriteToDisplay(operationTime, ticket, null, decimal.Zero, decimal.Zero);
			return operation;
		}
	}
}
