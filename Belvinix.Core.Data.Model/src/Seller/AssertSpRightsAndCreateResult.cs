/*
 * Adds a Created stock with its own type parameter to the FoundClientStock and FoundSpStock pair
 * of the base result.
 */
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Seller
{
    public class AssertSpRightsAndCreateResult<TStock, TCreated> : AssertSpRightsResult<TStock>
        where TStock : AccountStock
        where TCreated : AccountStock
    {
        /// <summary>
        /// Созданный счет/объект
        /// result.Created
        /// </summary>
        public TCreated Created;
    }
}
