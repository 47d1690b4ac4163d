/*
 * Defines the options and inputs of a seller's parameter resolver. CheckRightParam and
 * DiscountSource give several names to a few shared values, so aliases compare equal.
 * IParameterResolver hands out each input as a delegate, so the operation time, service point,
 * client, goods and payments are computed only when a caller invokes that delegate. A delegate
 * runs again on each call. IGoodParameterResolver adds cost, discounts and payer, and
 * ITimeableParameterResolver adds the sell time and timing schedules.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Model.Seller
{
    /// <summary>
    /// This is a plain enum, not a flags enum, so its members are not meant to be combined; Decent
    /// is 0 and WithCurrentClient is 16.
    /// </summary>
    public enum CheckRightParam
    {
        Decent,
        Strict,
        /// <summary>Сток клиента должен уже быть (не создаётся)</summary>
        CheckDest,
        /// <summary>Счёт (деньги) клиента должен уже быть</summary>
        DepositShouldExists,
        /// <summary>Берётся имеющийся сток клиента, новый не создаётся</summary>
        UseExisting,
        CheckSource,
        CreateIfNotExists,
        AssertActivate,
        BlockSellOnDeposit,
        CalculatePrice,
        Canceling,
        IsSignatoryClient,
        OnlyClientMayUse,
        Payer,
        PlaceOnly,
        RegularAudit,
        WithCurrentClient,

        // Те же проверки под другими именами
        None = Decent,
        NoCheck = Decent,
        Check = Strict,
        Throw = Strict,
    }

    public enum DiscountSource
    {
        None = 0,
        ServicePoint = 1,
        Client = 2,

        // Источники скидки под именами, которыми их задают продажи: скидка точки обслуживания или клиента
        NotUsingDiscount = None,
        Sp = ServicePoint,
        Seller = ServicePoint,
        Server = ServicePoint,
        Rule = ServicePoint,
        Procat = ServicePoint,
        ExternalDiscount = ServicePoint,
        UsedServicePointTypeDiscount = Client,
        ClientDiscount = Client,
        ClientDiscountStock = Client,
        ClientStock = Client,
        CardDiscount = Client,
    }

    public interface ICheckDetailId
    {
        int CheckDetailId { get; set; }
    }

    public interface IParameterResolver
    {
        Func<DateTime> OperationTime { get; }

        Func<ServicePoint> ServicePoint { get; }

        Func<SuperAccount> Client { get; }

        Func<bool> IsOffline { get; }

        Func<IEnumerable<AmountData>> GoodData { get; }

        Func<IEnumerable<PayData>> PayData { get; }

        Func<IEnumerable<AmountData>> AddData { get; }

        /// <summary>
        /// Yields an action over a DbManager, so the resolver can supply extra database work for
        /// the caller to run.
        /// </summary>
        Func<Action<DbManager>> AdditionalActions { get; }

        Func<Geography> Place { get; }

        Func<ICheckDetailId> CheckDetail { get; }
    }

    public interface IGoodParameterResolver : IParameterResolver
    {
        Func<decimal> Cost { get; }

        Func<IEnumerable<DiscountData>> DiscountData { get; }

        Func<SuperAccount> Payer { get; }
    }

    public interface ITimeableParameterResolver : IGoodParameterResolver, IParameterResolver
    {
        Func<DateTime?> SellTime { get; }

        Func<List<TimingSchedule>> TimingSchedules { get; }
    }

}
