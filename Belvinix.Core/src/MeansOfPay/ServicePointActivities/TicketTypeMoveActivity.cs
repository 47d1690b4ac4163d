/*
 * Sells a new count ticket from a service point's ticket-type stock to a client. The ticket is
 * created with the type's full count, activated at the sale time and queued as a one-unit
 * double-sided move from the type stock to the ticket. No rights check runs, so the result's
 * FoundClientStock is null.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Ticket;
    using Belvinix.Core.Transaction;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Common.Misc.Extensions.System;
    using System;
    public class TicketTypeMoveActivity
    {
        public static AssertSpRightsAndCreateResult<CountTicketTypeStock, CountTicket> RegisterTicketMove(TransactionStack transactionStack, CountTicketTypeStock servicePointTicketTypeStock, CountTicketTypeStock clientTicketTypeStock, ServicePoint servicePoint, SuperAccount client, DateTime operationTime, DateTime? sellTime, System.Collections.Generic.List<TimingSchedule> timingSchedules, bool isOffline)
        {
            // A default operationTime becomes the current time, so both activation and the
            // transaction get a real time.
            if (operationTime == default(DateTime))
            {
                operationTime = DateTimeExtensions.Now;
            }
            CountTicket countTicket = CreateTicketActivity.Create(servicePointTicketTypeStock.TicketType, client, timingSchedules);
            // sellTime, when set, replaces operationTime for activation only; the transaction
            // keeps operationTime.
            TryActivateActivity.TryActivate(countTicket, ((sellTime) != null) ? sellTime.GetValueOrDefault() : operationTime, false, false);
            TransactionController.AddToStack(transactionStack, servicePoint, TransactionType.DoubleSided, servicePointTicketTypeStock, countTicket, 1M, operationTime, isOffline, false, null, null);
            // The reported service-point stock is the one passed in.
            return new AssertSpRightsAndCreateResult<CountTicketTypeStock, CountTicket> { Created = countTicket, FoundClientStock = null, FoundSpStock = servicePointTicketTypeStock };
        }
    }
}
