using System;
using System.Collections.Generic;
using System.Linq;
using ALVITIA.Common.Caption;

namespace Belvinix.Common.Misc.DataAccess {
    /// <summary>
    /// Представление перечисления
    /// </summary>
    public class EnumView {

        /// <summary>
        /// Порядок
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Значение
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Caption { get; set; }
      
        /// <summary>
        /// Создания списка представления перечислений
        /// </summary>
        public static List<EnumView> Create(Type typeOfEnum) {
           
            // A converter is built once for the whole list.
            var converter = new LocalizedEnumConverter(typeOfEnum);

            var values = new List<EnumView>();

            // Values come in the order Enum.GetValues gives them, which is sorted by underlying
            // value, not declaration order.
            foreach ( var value in Enum.GetValues(typeOfEnum) ) {
                // Id takes the underlying integer value, not the position in the list.
                var enumView = new EnumView {
                    Id = BLToolkit.Common.Convert.ToInt32(value),
                    Value = value,
                    Caption = converter.ConvertToString(value)
                };

                values.Add(enumView);
            }

            return values;
        }

        public static List<EnumView> Create<T>() {
            return Create(typeof(T));
        }



        /// <summary>
        /// Кэшированные подписи у объектов перечисления
        /// </summary>
        private static Dictionary<object, string> _captions = new Dictionary<object, string>();


        /// <summary>
        /// Получить локализованное название для объекта перечиления. Подпсои кэшируются.
        /// </summary>
        public static string GetCaption(object enumValue) {
            // The converter is built before the cache lookup, so a cache hit still pays for it. A
            // null enumValue throws here.
            var converter = new LocalizedEnumConverter(enumValue.GetType());

            // The shared static dictionary is locked so concurrent callers cannot race between
            // this check and Add.
            lock ( _captions ) {
                if ( _captions.ContainsKey(enumValue) )
                    return _captions[enumValue];


                var result = converter.ConvertToString(enumValue);

                // Entries are never evicted, so the cache grows with every distinct value seen.
                _captions.Add(enumValue, result);

                return result;
            }
        }


        /// <summary>
        /// Lists only the given values, in the order given, with duplicates kept; the caption comes
        /// from the static converter helper.
        /// </summary>
        public static List<EnumView> Create<T>(IEnumerable<T> stocks)
        {
            return stocks.Select(e => new EnumView
                {
                    Id = BLToolkit.Common.Convert.ToInt32(e),
                    Value = e,
                    Caption = LocalizedEnumConverter.EnumToString(e),
                }
            ).ToList();
        }
    }
}
