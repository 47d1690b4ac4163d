namespace Belvinix.Core.Data.Model.Tariffs
{
	using System;
	using System.Diagnostics;
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using Belvinix.Core.Data.Model.ScheduleObjects;

	/// <summary>
	/// Стоимостная операция 
	/// </summary>
    [DebuggerDisplay("Price={Amount} Allow={Allow} TimingInterval={TimingInterval.Description}")]
	public abstract class PriceItem
	{
        private TimingInterval _timingInterval;

        /// <summary> Конструктор по умолчанию</summary>
        protected PriceItem()
        {
        }

        /// <summary>
        /// Создает новый экземпляр
        /// </summary>
        public static PriceItem CreateInstance()
        {
            // The abstract members are supplied by a BLToolkit-generated class, so instances must
            // come from these factories.
            return TypeAccessor.CreateInstance<PriceItem>();
        }

        /// <summary>
        /// Создает новый экземпляр для указанного учетного интервала
        /// </summary>
        /// <param name="interval">Учетный интервал</param>
        public static PriceItem CreateInstance(TimingInterval interval)
        {
            var item = CreateInstance();
            // An instance made by the parameterless factory has no interval, so Step, Delta,
            // TimeStart, TimeEnd and Minutes throw until TimingInterval is assigned.
            item._timingInterval = interval;
            return item;
        }

        #region Public
        /// <summary>
        /// Разрешено ли предоставление
        /// </summary>
        public abstract bool Allow { get; set; }

        /// <summary>
        /// Step, Delta, TimeStart and TimeEnd are not stored here; they read and write the shared
        /// TimingInterval, so changes show up in every holder of the same interval.
        /// </summary>
        public int Step
        {
            get { return TimingInterval.Step; }
            set { TimingInterval.Step = value; }
        }

        public int Delta
        {
            get { return TimingInterval.Delta; }
            set { TimingInterval.Delta = value; }
        }

        public DateTime TimeStart
        {
            get { return TimingInterval.TimeStart; }
            set { TimingInterval.TimeStart = value; }
        }

        public DateTime TimeEnd
        {
            get { return TimingInterval.TimeEnd; }
            set { TimingInterval.TimeEnd = value; }
        }

        public TimingInterval TimingInterval
        {
            get { return _timingInterval; }
            set { _timingInterval = value; }
        }

        /// <summary> 
        /// Продолжительность учетного интервала
        /// </summary>
        [MapIgnore]
        public int Minutes
        {
            // This is the interval's Duration, which the property name gives in minutes.
            get { return TimingInterval.Duration; }
        }

        /// <summary>
        /// Сумма
        /// </summary>
        public abstract decimal Amount { get; set; }

        /// <summary>
        /// Стоимость обслуживающего (только для обслуживания)
        /// </summary>
        public decimal AttendantAmount { get; set; }

        /// <summary>
        /// Минимальная стоимость за период
        /// </summary>
        public abstract decimal Min { get; set; }

        /// <summary>
        /// Максимальная стоимость за период
        /// </summary>
        public abstract decimal Max { get; set; }

        /// <summary>
        /// Округление до
        /// </summary>
        public abstract int Round { get; set; }

        /// <summary>
        /// Превышение на которое может попробовать списаться клиент
        /// </summary>
        public abstract decimal Overdraft { get; set; }

		#endregion
	}
}
