namespace Belvinix.Core.Data.Model.Procat
{
    using System;

    using BLToolkit.Mapping;
    using BLToolkit.TypeBuilder;

    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;

    /// <summary>
    /// Категория, указывающая проекции запасов в детализированном складе на склад запасов
    /// </summary>
    [MapField("TagId", "Tag.Id")]
    [MapField("Tag2Id", "Tag2.Id")]
    public abstract class ProcatCategory : Category, ITag
    {
        /// <summary>
        /// Ожидаемое время использования инвентаря в минутах
        /// </summary>
        [MapField("TimeDelay")]
        public abstract float ExpectedTimeMinutes { get; set; }

        /// <summary>
        /// Значение, указывающее, требуется ли предоплата
        /// </summary>
        [MapField("PayOnRead")]
        public abstract bool IsPrepayRequired { get; set; }

        /// <summary>
        /// Основной тег, определяющий тарифную политику в категории запасов
        /// </summary>
        public abstract Tag Tag { get; set; }

        /// <summary>
        /// Вторичный тег, определяющий тарифную политику в категории запасов
        /// </summary>
        public abstract Tag Tag2 { get; set; }

        /// <summary>
        /// Ожидаемое время использования инвентаря в категории
        /// </summary>
        [MapIgnore]
        public TimeSpan ExpectedTimeInZone
        {
            get
            {
                // Minutes are stored as float, so for example 90 minutes gives a span of 1 hour 30
                // minutes, and fractional minutes survive.
                return TimeSpan.FromMinutes(this.ExpectedTimeMinutes);
            }

            set
            {
                // Narrowing to float can lose precision for very long spans.
                this.ExpectedTimeMinutes = (float)value.TotalMinutes;
            }
        }

        /// <summary>
        /// Дополнительная обработка виртуального метода обработки изменения свойства
        /// </summary>
        /// <param name="propertyName">Как описано в контракте реализуемого метода</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == PropNameExpectedTimeMinutes)
            {
                // Negative times are clamped to zero; the assignment raises this handler again,
                // but then the value is no longer negative, so it stops.
                if (this.ExpectedTimeMinutes < 0)
                {
                    this.ExpectedTimeMinutes = 0;
                }
            }

            // Base notification runs after clamping, so subscribers see the corrected value.
            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Имя свойства <see cref="ExpectedTimeMinutes"/>
        /// </summary>
        public static readonly string PropNameExpectedTimeMinutes = "ExpectedTimeMinutes";
    }
}
