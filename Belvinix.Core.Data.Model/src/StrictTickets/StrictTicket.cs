using Belvinix.Core.Data.Model.Base;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Model.StrictTickets
{
    /// <summary>
    /// Бланк строгой отчётности (БСО): карта с серией и номером бланка
    /// </summary>
    public abstract class StrictTicket : Card
    {
        /// <summary>Серия бланка</summary>
        public abstract string TicketSet { get; set; }

        /// <summary>Номер бланка</summary>
        public abstract int TicketNumber { get; set; }

        /// <summary>Бланк на месте карты: тот же код и категория</summary>
        public static StrictTicket CreateInstance(Card card)
        {
            var ticket = TypeAccessor<StrictTicket>.CreateInstance();
            ticket.Code = card.Code;
            ticket.StockCategory = card.StockCategory;
            return ticket;
        }
    }
}
