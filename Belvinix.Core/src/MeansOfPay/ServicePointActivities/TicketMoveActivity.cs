/*
 * Returns a client's count ticket to a service point. The ticket is marked inactive, and a
 * one-unit double-sided move from the ticket to the service point's ticket-type stock is queued.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Ticket;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Transaction;
    using System;
    using Belvinix.Core.MeansOfPay;
    public class TicketMoveActivity
    {
        public static void Return(TransactionStack transactionStack, ServicePoint servicePoint, Belvinix.Core.Data.Model.Accounting.SuperAccount client, Belvinix.Core.Data.Model.Ticket.CountTicketTypeStock servicePointCountTicketTypeStock, Belvinix.Core.Data.Model.Ticket.CountTicketTypeStock clientCountTicketTypeStock, Belvinix.Core.Data.Model.Ticket.CountTicket clientCountTicket, System.DateTime operationTime, bool isOffline)
        {
            // Deactivation happens before the stock lookup, so the ticket is marked inactive
            // whatever the lookup finds.
            clientCountTicket.IsActive = false;
            if (servicePointCountTicketTypeStock == null)
            {
                // When no stock is supplied, the lookup uses the ticket's type as the primary
                // property.
                servicePointCountTicketTypeStock = servicePoint.FindAccountStockWithPrimaryProperty<CountTicketTypeStock>(clientCountTicket.TicketType, null);
            }
            TransactionController.AddToStack(transactionStack, servicePoint, TransactionType.DoubleSided, clientCountTicket, servicePointCountTicketTypeStock, 1M, operationTime, isOffline, false, null, null);
        }
    }
}
