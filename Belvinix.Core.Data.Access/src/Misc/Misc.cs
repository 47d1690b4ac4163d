/*
 * Defines two exceptions for a stock that is either absent or not loaded from the database in
 * sufficient volume. Both pass false as the second base-constructor argument, and the load variant
 * can build its message from a given stock.
 */
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;
namespace Belvinix.Core.Data.Access.Misc
{
    public class StockNotFoundException : TerminateException
    {
        public StockNotFoundException() : this("Сток не найден") { }

        public StockNotFoundException(string message) : base(message, false) { }
    }

    public class StockNotLoadedException : TerminateException
    {
        public StockNotLoadedException() : this("Сток не загружен из БД") { }

        public StockNotLoadedException(string message) : base(message, false) { }

        public StockNotLoadedException(Stock stock, string userMessage) : this(FormMessage(stock, userMessage)) { }

        public StockNotLoadedException(Stock stock) : this(FormMessage(stock, "")) { }

        /// <summary>
        /// A null stock yields "&lt;Null&gt;" for both its text and its LoadState. The caller's
        /// note comes last, and is empty when the one-argument stock constructor is used.
        /// </summary>
        static private string FormMessage(Stock stock, string userMessage)
        {
            return string.Format("Счёт {0} не был загружен из БД в достаточном объёме. Фактическая загрузка {1}. {2}",
                                 stock == null ? "<Null>" : stock.ToString(),
                                 stock == null ? "<Null>" : stock.LoadState.ToString(), userMessage);
        }
    }
    }
