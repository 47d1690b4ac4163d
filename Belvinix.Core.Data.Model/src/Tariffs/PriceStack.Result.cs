/*
 * Holds the outcome of a price calculation: whether the sale is allowed, the total, the overdraft,
 * a count and detail entries per interval. Add puts an entry into the list and adds its amount to
 * Amount. Clone copies the list so that each copy can grow on its own.
 */
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc;

namespace Belvinix.Core.Data.Model.Tariffs
{
    /// <summary>
    /// Результат расчёта стоимости: разрешено ли, сумма, кредит, количество и позиции (по интервалам)
    /// </summary>
    public class PriceStack
    {
        /// <summary>
        /// Not readonly, because Clone assigns a copied list to the clone.
        /// </summary>
        private List<Entry> _details = new List<Entry>();

        public static PriceStack CreateInstance()
        {
            // Count starts at one; Allow stays false until it is set.
            return new PriceStack { Count = 1 };
        }

        public static PriceStack CreateInstance(bool allow, decimal? price = null)
        {
            var stack = CreateInstance();
            stack.Allow = allow;
            // A null price becomes zero, e.g. CreateInstance(false) is a disallowed price of 0.
            stack.Amount = price ?? 0;
            return stack;
        }

        /// <summary>Строка расчёта: сумма за количество (минут) по учётному интервалу и позиции тарифа</summary>
        public class Entry
        {
            public decimal Count { get; set; }
            public decimal Amount { get; set; }
            public decimal AttendantAmount { get; set; }
            public ScheduleObjects.TimingInterval Interval { get; set; }
            public PriceItem PriceItem { get; set; }
        }

        /// <summary>Добавляет строку расчёта к итогу</summary>
        public void Add(Entry entry)
        {
            // Amount grows only by what passes through here. Entries put straight into Details
            // don't change it.
            Amount += entry.Amount;
            _details.Add(entry);
        }

        public bool Allow { get; set; }
        public decimal Amount { get; set; }
        /// <summary>Допустимый кредит</summary>
        public decimal Overdraft { get; set; }
        public decimal Count { get; set; }
        public TimingScheduleTime TimingScheduleTime { get; set; }
        public BookingPayMethod PayBookingMethod { get; set; }

        /// <summary>Позиции расчёта</summary>
        public List<Entry> Details
        {
            get { return _details; }
        }

        public PriceStack Clone()
        {
            var clone = (PriceStack)MemberwiseClone();
            // The list is copied but the entries are shared, so changing an entry through the
            // clone also changes it in the original.
            clone._details = _details.ToList();
            return clone;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Allow, Amount);
        }
    }
}
