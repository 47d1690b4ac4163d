/*
 * Carries the inputs of a price calculation: the good, payment, client, quantity, time marks, day
 * type and client tags. It also holds two flags that tariff extensions set to steer the walk
 * through them. Clone makes a shallow copy but gives the copy its own tag list, so one branch can
 * change its list without affecting another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ScheduleObjects;

namespace Belvinix.Core.Data.Model.Tariffs
{
    /// <summary>
    /// Контекст расчёта стоимости: что, чем, кому, когда и на какой период
    /// </summary>
    public class PriceContext
    {
        /// <summary>
        /// The field is readonly and is replaced only by reflection in Clone.
        /// </summary>
        private readonly TagList _tags = new TagList();

        public PriceContext()
        {
            // Quantity defaults to one.
            Count = 1;
        }

        /// <summary>Объект продажи</summary>
        public Accounting.Category Good { get; set; }
        /// <summary>Средство оплаты</summary>
        public PayMean Pay { get; set; }
        public SuperAccount Client { get; set; }
        public ClientCategory ClientCategory { get; set; }
        public decimal Count { get; set; }
        public decimal? FixedAmount { get; set; }

        public DateTime From { get; set; }
        public DateTime To { get; set; }
        public DateTime Time { get; set; }
        public DateTime Begin { get; set; }
        public TimeSpan FromShift { get; set; }
        public TimeSpan FromShiftRab { get; set; }
        public bool UseTimeStops { get; set; }

        public DayType Day { get; set; }
        public Calendar Calendar { get; set; }
        /// <summary>Учётный период; null - берётся из тарифа</summary>
        public TimingScheduleTime? TimingScheduleTime { get; set; }
        /// <summary>Допустимые способы оплаты брони (категории клиента); null - любые</summary>
        public IEnumerable<BookingPayMethod> PayMeanMethods { get; set; }
        public int? PlaceTypeId { get; set; }
        public bool IsPayByBooking { get; set; }

        /// <summary>Общая длительность, минут (для повременных тарифов)</summary>
        public int? TotalMinutes { get; set; }
        public bool IsTimeMarksSet { get; set; }
        public bool IsTiming { get; set; }

        /// <summary>Числовые теги клиента</summary>
        public TagList Tags
        {
            get { return _tags; }
        }

        /// <summary>Остановить перебор расширений текущего уровня</summary>
        public bool StopExtensions { get; set; }
        /// <summary>Текущая ветка расширений не подходит</summary>
        public bool StopBranch { get; set; }

        public PriceContext Clone()
        {
            // MemberwiseClone shares references such as Client and Calendar, and it copies
            // StopExtensions and StopBranch as they currently stand.
            var clone = (PriceContext)MemberwiseClone();
            // The list is replaced with a new one holding the same tag objects, so the tags
            // themselves are still shared.
            clone._tagsCopy(_tags);
            return clone;
        }

        private void _tagsCopy(IEnumerable<IAccountTag> tags)
        {
            // The readonly field can't be assigned outside a constructor, hence reflection. The
            // name string must match the field, or GetField returns null and SetValue throws.
            var field = typeof(PriceContext).GetField("_tags", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            field.SetValue(this, new TagList(tags));
        }

        /// <summary>Теги с доступом по тегу</summary>
        public class TagList : List<IAccountTag>
        {
            public TagList()
            {
            }

            public TagList(IEnumerable<IAccountTag> tags) : base(tags)
            {
            }

            public IAccountTag this[Tag tag]
            {
                // Returns the first entry whose Tag equals the given tag, or null if none does.
                // Entries without a Tag are skipped.
                get { return this.FirstOrDefault(t => t.Tag != null && t.Tag.Equals(tag)); }
            }
        }
    }
}
