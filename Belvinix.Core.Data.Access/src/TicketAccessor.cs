/*
 * Ticket-count accessor over account stock; every operation is inherited unchanged from
 * AccountStockAccessorBase.
 */
namespace Belvinix.Core.Data.Access
{
    using Belvinix.Core.Data.Access.Base;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Ticket;

    public abstract class TicketAccessor : AccountStockAccessorBase<CountTicket, AccountStock, TicketAccessor>
    {
    }
}
