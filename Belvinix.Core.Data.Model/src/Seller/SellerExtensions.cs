/*
 * Works out which stock of one category the service point and the client hold for a sale. Stocks
 * that are not passed in are looked up on their owners. Depending on the check mode, a missing
 * stock causes a throw or the creation of a new client stock. The generic overload wraps the
 * Type-based one and casts its results back. Two helpers pick the first data row whose stock is of
 * a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc;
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
        /// Стоки точки обслуживания и клиента одной категории: переданные или найденные у владельцев. Точка обслуживания
        /// без такого стока не настроена на эту категорию (строгая проверка - ошибка); клиенту без такого стока он
        /// создаётся (кроме UseExisting и OnlyClientMayUse; CheckDest и DepositShouldExists требуют, чтобы он уже был).
        /// Сток клиента ищется среди удовлетворяющих condition; не найден и задано message - ошибка с этим сообщением
        /// </summary>
        public static AssertSpRightsResult<T> AssertSpRights<T>(this T spStock, T clientStock, ServicePoint servicePoint, SuperAccount client,
            CheckRightParam checkRight = CheckRightParam.None, string message = null, Func<T, bool> condition = null)
            where T : AccountStock
        {
            // The typed condition is wrapped to accept AccountStock by casting; a null condition
            // stays null, so the untyped method skips that filter.
            var result = AssertSpRights(typeof(T), spStock, clientStock, servicePoint, client, checkRight, message,
                condition == null ? (Func<AccountStock, bool>)null : a => condition((T)a));
            // The casts hold because passed stocks are T, both lookups accept only typeof(T)
            // instances, and a clone takes the sample's runtime type.
            return new AssertSpRightsResult<T> { FoundSpStock = (T)result.FoundSpStock, FoundClientStock = (T)result.FoundClientStock };
        }

        public static AssertSpRightsResult<AccountStock> AssertSpRights(Type stockType, AccountStock spStock, AccountStock clientStock, ServicePoint servicePoint,
            SuperAccount client, CheckRightParam checkRight = CheckRightParam.None, string message = null, Func<AccountStock, bool> condition = null)
        {
            // The sample's primary property drives both lookups; spStock is used when both stocks
            // are given. If neither is given there is nothing to match, so the call throws.
            var sample = spStock ?? clientStock;
            if (sample == null)
                throw new ArgumentNullException("spStock");

            var result = new AssertSpRightsResult<AccountStock> { FoundSpStock = spStock, FoundClientStock = clientStock };
            // The service point lookup filters only by type; condition applies to the client
            // lookup alone.
            if (result.FoundSpStock == null && servicePoint != null)
                result.FoundSpStock = servicePoint.FindAccountStockWithSamePrimaryProperty(sample, stockType.IsInstanceOfType);
            // Only Strict makes a missing service point stock an error; in the other modes
            // FoundSpStock may stay null.
            if (result.FoundSpStock == null && servicePoint != null && checkRight == CheckRightParam.Strict)
                throw new TerminateException(
                    string.Format(Properties.Resources.CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredLong, servicePoint.Name),
                    string.Format(Properties.Resources.CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredShort, servicePoint.Name));

            // Without a client, FoundClientStock stays as passed, which may be null.
            if (result.FoundClientStock == null && client != null)
            {
                result.FoundClientStock = client.FindAccountStockWithSamePrimaryProperty(sample,
                    a => stockType.IsInstanceOfType(a) && (condition == null || condition(a)));
                if (result.FoundClientStock == null)
                {
                    // A caller-supplied message takes priority over the check mode.
                    if (message != null)
                        throw new RightNotExistException(message, message, true);
                    // CheckDest and DepositShouldExists require the client to already hold the
                    // stock.
                    if (checkRight == CheckRightParam.CheckDest || checkRight == CheckRightParam.DepositShouldExists)
                        throw new RightNotExistException(string.Format("Проверка прав завершена с ошибкой. Параметр проверки:'{0}', тип стока '{1}' ",
                            checkRight, sample.GetType().Name));
                    // For the remaining modes, a new stock of the sample's type is cloned for the
                    // client and marked active.
                    if (checkRight != CheckRightParam.UseExisting && checkRight != CheckRightParam.OnlyClientMayUse)
                    {
                        result.FoundClientStock = sample.Clone(sample.GetType(), client);
                        result.FoundClientStock.IsActive = true;
                    }
                }
            }
            return result;
        }

        /// <summary>Первая запись, сток которой - TStock (требуется)</summary>
        public static TData First<TData, TStock>(IEnumerable<TData> data)
            where TData : AmountData
            where TStock : AccountStock
        {
            // This throws InvalidOperationException when no row holds a TStock; use FirstOrDefault
            // for rows that may be absent.
            return data.First(d => d.AccountStock is TStock);
        }

        /// <summary>Первая запись, сток которой - TStock, или null</summary>
        public static TData FirstOrDefault<TData, TStock>(IEnumerable<TData> data)
            where TData : AmountData
            where TStock : AccountStock
        {
            // Null data yields null instead of an exception.
            return data == null ? null : data.FirstOrDefault(d => d.AccountStock is TStock);
        }
    }
}
