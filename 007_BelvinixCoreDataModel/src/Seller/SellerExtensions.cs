using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Model.Seller
{
    /// <summary>
    /// Проверки прав точки обслуживания на стоки при продаже
    /// </summary>
    public static class SellerExtensions
    {
        /// <summary>
        /// Находит сток точки обслуживания и сток клиента той же категории: переданный или найденный у владельца
        /// </summary>
        public static AssertSpRightsResult<T> AssertSpRights<T>(this T spStock, T clientStock, ServicePoint servicePoint, SuperAccount client, CheckRightParam checkRight)
            where T : AccountStock
        {
            var sample = spStock ?? clientStock;
            var result = new AssertSpRightsResult<T> { FoundSpStock = spStock, FoundClientStock = clientStock };
            if (sample == null)
                return result;

            if (result.FoundSpStock == null && servicePoint != null && servicePoint.SuperAccount != null)
                result.FoundSpStock = servicePoint.SuperAccount.AccountStocks.OfType<T>().FirstOrDefault(s => Equals(s.StockCategory, sample.StockCategory));
            if (result.FoundClientStock == null && client != null)
                result.FoundClientStock = client.AccountStocks.OfType<T>().FirstOrDefault(s => Equals(s.StockCategory, sample.StockCategory));

            if (checkRight == CheckRightParam.Strict && result.FoundSpStock == null)
                throw new InvalidOperationException(string.Format("Точка обслуживания {0} не работает со стоком {1}", servicePoint, sample));
            return result;
        }

        /// <summary>Первая запись, сток которой - TStock (требуется)</summary>
        public static TData First<TData, TStock>(IEnumerable<TData> data)
            where TData : AmountData
            where TStock : AccountStock
        {
            return data.First(d => d.AccountStock is TStock);
        }

        /// <summary>Первая запись, сток которой - TStock, или null</summary>
        public static TData FirstOrDefault<TData, TStock>(IEnumerable<TData> data)
            where TData : AmountData
            where TStock : AccountStock
        {
            return data == null ? null : data.FirstOrDefault(d => d.AccountStock is TStock);
        }
    }
}
