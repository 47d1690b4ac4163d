namespace Belvinix.Common.Attributes
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Аттрибут "Единица измерения"
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class MesaureAttribute : System.Attribute
    {
        /// <summary>
        /// Товар, который учитывается по количеству (PaidZoneVisit)
        /// </summary>
        public const string Count = "Count";

        /// <summary>
        /// Товар, который учитывается по времени (напр. PaidZoneTime)
        /// </summary>
        public const string Time = "Time";

        /// <summary>
        /// Атрибут для остальных случаев
        /// - классификации
        /// - зоны
        /// </summary>
        public const string None = "None";

        /// <summary>
        /// Единица измерения
        /// </summary>
        public string Measure { get; private set; }

        /// <summary>
        /// Кеш
        /// </summary>
        private static readonly Dictionary<StockName, string> _cache;

        static MesaureAttribute()
        {
            var type = typeof(StockName);
            var val = System.Enum.GetValues(type);

            // Sized to the count of StockName values, so every defined member gets exactly one
            // entry.
            _cache = new Dictionary<StockName, string>(val.Length);

            foreach (StockName p in val)
            {
                // Measure is read from the field's own attribute. Subclasses such as
                // CountAttribute pass their constant up, so [MesaureAttribute.Count] yields
                // "Count".
                var table = type.GetField(System.Enum.GetName(type, p)).GetCustomAttributes(typeof(MesaureAttribute), false).FirstOrDefault();
                // Members without a measure attribute map to string.Empty, not None. Callers can
                // tell "never marked" from "marked None".
                var res = table != null ? ((MesaureAttribute)table).Measure : string.Empty;
                _cache[p] = res; // у другого написания того же вида учета те же атрибуты
            }
        }

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="measure"></param>
        public MesaureAttribute(string measure)
        {
            Measure = measure;
        }

        /// <summary>
        /// Количество
        /// </summary>
        public sealed class CountAttribute : MesaureAttribute
        {
            /// <summary>
            /// конструктор
            /// </summary>
            public CountAttribute()
                : base(Count)
            {
            }
        }

        /// <summary>
        /// Время
        /// </summary>
        public sealed class TimeAttribute : MesaureAttribute
        {
            /// <summary>
            /// конструктор
            /// </summary>
            public TimeAttribute()
                : base(Time)
            {
            }
        }

        /// <summary>
        /// Нету
        /// </summary>
        public sealed class NoneAttribute : MesaureAttribute
        {
            /// <summary>
            /// конструктор
            /// </summary>
            public NoneAttribute()
                : base(None)
            {
            }
        }

        /// <summary>
        /// Получить единицу измерения
        /// </summary>
        /// <param name="stockName"></param>
        /// <returns></returns>
        public static string GetMeasure(StockName stockName)
        {
            // Throws KeyNotFoundException for a value not defined in StockName, such as
            // (StockName)16. Every defined member has an entry, even when that entry is empty.
            return _cache[stockName];
        }
    }
}
