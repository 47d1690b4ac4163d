using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Seller
{
    /// <summary>
    /// Both fields are public and start as null until they are filled in.
    /// </summary>
    public class AssertSpRightsResult<TStock> where TStock : AccountStock
    {
        /// <summary>
        /// Найденный счет клиента
        /// result.FoundClientStock
        /// </summary>
        public TStock FoundClientStock;

        /// <summary>
        /// Найденный счет службы быта
        /// result.FoundSpStock
        /// </summary>
        public TStock FoundSpStock;
    }
}
