/*
 * Binds the generic account stock accessor base to CountTicketTypeStock and AccountStock, adding
 * no members of its own.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Ticket;

namespace Belvinix.Core.Data.Access
{
    public abstract class CountTicketStockAccessor :
        AccountStockAccessorBase<CountTicketTypeStock, AccountStock, CountTicketStockAccessor>
    {
    }
}
