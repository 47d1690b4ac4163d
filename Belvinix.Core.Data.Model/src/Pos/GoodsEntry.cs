namespace Belvinix.Core.Data.Model.Pos
{
    /// <summary>
    /// Запись о проданном товаре (для чека)
    /// </summary>
    public class GoodsEntry : CheckEntry
    {
        #region свойства и поля

        /// <summary>
        /// Цена за единицу товара по чеку
        /// </summary>
        public decimal _price;
        
        /// <summary>
        /// Цена за единицу товара по чеку
        /// </summary>
        public virtual decimal Price
        {
            get
            {
                return this._price;
            }

            protected set
            {
                this._price = value;
            }
        }

        /// <summary>
        /// Количество товара по чеку
        /// </summary>
        public decimal Count = 1.0M;

        /// <summary>
        /// Секция, в которой был отбит товар (для таблицы НДС)
        /// </summary>
        public int Section = 1;

        #endregion свойства и поля

        #region конструкторы

            /// <summary>
            /// Создает запись
            /// </summary>
            /// <param name="text">Название</param>
            /// <param name="price">Цена</param>
            /// <param name="count">Количество</param>
        /// <param name="section">Секция, в которой был отбит товар (для таблицы НДС)</param>
            public GoodsEntry(string text, decimal price, decimal count, int section)
            : base(text)
        {
            // The price is set through the virtual property, so a subclass override of Price also
            // affects construction.
            this.Price = price;
            this.Count = count;
            this.Section = section;
        }

            /// <summary>
            /// Создает запись
            /// </summary>
            /// <param name="text">Название</param>
            /// <param name="price">Цена</param>
            /// <param name="count">Количество</param>
            public GoodsEntry(string text, decimal price, decimal count)
            : this(text, price, count, 1)
            {
            }

        /// <summary>
            /// Создает запись
            /// </summary>
            /// <param name="text">Название</param>
        /// <param name="price">Цена</param>
            public GoodsEntry(string text, decimal price)
            : this(text, price, 1.0M, 1)
            {
            }

        /// <summary>
            /// Создает запись с нулевой ценой
            /// </summary>
            /// <param name="text">Текст строки</param>
            protected GoodsEntry(string text)
            : this(text, 0.0M)
        {
        }
        #endregion конструкторы
    }
}
