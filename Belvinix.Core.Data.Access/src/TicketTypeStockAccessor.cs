/*
 * Accessor for ticket-type stock counts per account; it adds nothing and inherits all behavior
 * from AccountStockAccessorBase.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Ticket;

namespace Belvinix.Core.Data.Access
{
    public abstract class TicketTypeStockAccessor : AccountStockAccessorBase<CountTicketTypeStock, AccountStock, TicketTypeStockAccessor>
    {
    }
}
