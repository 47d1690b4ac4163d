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
        private List<PriceItem> _details = new List<PriceItem>();

        public static PriceStack CreateInstance()
        {
            return new PriceStack { Count = 1 };
        }

        public static PriceStack CreateInstance(bool allow, decimal? price)
        {
            var stack = CreateInstance();
            stack.Allow = allow;
            stack.Amount = price ?? 0;
            return stack;
        }

        /// <summary>Строка расчёта: сумма за количество</summary>
        public class Entry
        {
            public decimal Count { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>Добавляет строку расчёта к итогу</summary>
        public void Add(Entry entry)
        {
            Amount += entry.Amount;
        }

        public bool Allow { get; set; }
        public decimal Amount { get; set; }
        /// <summary>Допустимый кредит</summary>
        public decimal Overdraft { get; set; }
        public decimal Count { get; set; }
        public TimingScheduleTime TimingScheduleTime { get; set; }
        public BookingPayMethod PayBookingMethod { get; set; }

        /// <summary>Позиции расчёта</summary>
        public List<PriceItem> Details
        {
            get { return _details; }
        }

        public PriceStack Clone()
        {
            var clone = (PriceStack)MemberwiseClone();
            clone._details = _details.ToList();
            return clone;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Allow, Amount);
        }
    }
}
