using System.Linq;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.PaidZones;

namespace Belvinix.Core
{
    /// <summary>
    /// Методы-расширения для объекта Belvinix.Core.Data.Model.Accounting.AccountStock
    /// </summary>
    public static class AccountSockExtensions
    {
        /// <summary>
        /// Определяет можно ли вернуть карту.
        /// </summary>
        /// <param name="card">
        /// Карта
        /// </param>
        /// <returns>
        /// Можно ли вернуть карту
        /// </returns>
        public static bool CanReturn(this Card card)
        {
            // A card may be returned only when the owner is operatable, holds no active stored
            // pledge and has no inventory entry and no paid zone visit with a positive amount.
            return card.Owner.IsOperatable &&
                   Controllers.StoredPledgeController.GetActive(card.Owner) == null &&
                   card.Owner.AccountStocks.Where(a => a is InventoryBase || (a is PaidZoneVisit && a.Amount > 0m))
                       .FirstOrDefault() == null;
        }
    }
}
