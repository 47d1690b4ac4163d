/*
 * Checks that a count ticket may pay for a facility, then books the sale. The checks run first:
 * the pass limit (only when isDecide is set), offline actualisation, and whether the ticket is
 * active. Next the tariff for the facility type and the ticket's pay mean is validated and priced,
 * and the price is checked against the ticket. Only after that is a transaction stack created if
 * needed and a master transaction started. The facility sale and the ticket move are then written
 * to it. Any failed check throws before anything is written to the stack.
 */
using System;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Goods;
using Belvinix.Core.Helpers;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
	public class DecideFacilityForTicket
	{
		public static IndicationInfo Decide(ServicePoint servicePoint, Belvinix.Core.Data.Model.Accounting.SuperAccount client, Facility spFacility, CountTicket ticket, DateTime operationTime, bool isOffline, bool isDecide, ref TransactionStack transactionStack) {
			if (isDecide) {
				// Sell passes isDecide false, so the pass limit is checked only on a decide-only
				// call.
				PassLimitTerminator.AssertPassLimit(ticket, isOffline, operationTime);
			}
			PassLimitTerminator.AssertOfflineActualisation(isOffline, operationTime);
			if (!ticket.IsActive) {
				// The exception carries a short text and a message chosen by ticket type.
				throw new TerminateException(ticket.Name + " не действителен", MessageHelper.InactiveMessage(ticket.TicketType));
			}
			PriceContext priceContext;
			PriceStack priceStack;
			Facility facility = spFacility;
			Facility otherFacility = null;
			// The ticket's stock category is cast to a PayMean, so the tariff lookup runs against
			// the ticket type.
			PayMean payMean = (PayMean)ticket.StockCategory;
			TariffController.Validate(facility.FacilityType, payMean, null, new[] { BookingPayMethod.OnArrival, BookingPayMethod.BookingPrice });
			GetTariffActivity.CalculateAndValidateTariff(facility.FacilityType, payMean, operationTime, client,
				out priceContext, out priceStack);
			// The priced amount is checked against the ticket before any transaction exists, so a
			// failure leaves nothing behind.
			MaxTimeTerminator.Check(ticket, priceStack.Amount);
			if (transactionStack==null) {
				// The new stack goes back to the caller through ref, so callers can commit it.
				transactionStack = new TransactionStack();
			}
			TransactionController.StartMasterTransaction(transactionStack, servicePoint, servicePoint.SuperAccount, client, null,
				operationTime, isOffline);
			FacilityActivity.SellFacility(transactionStack, ref facility, ref otherFacility, servicePoint, client, 
				operationTime, isOffline, priceStack, priceContext);			
			// The ticket move is registered for the same amount that was priced for the facility.
			var operation = TicketActivity.RegisterTicketMove(transactionStack, ticket, null, servicePoint, priceStack.Amount, operationTime, true, isDecide, isOffline);
			return (operation);
		}
	}
}
