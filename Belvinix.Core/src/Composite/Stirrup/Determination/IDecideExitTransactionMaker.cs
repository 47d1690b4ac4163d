/*
 * Declares the transaction side of an exit decision for a paid zone: StartMt, extra database work
 * passed as a DbManager callback, and the Ts stack. It also covers zero-money transactions taking
 * an enter time, booking payments, and a money move priced from a price stack and context.
 * Finally, it covers exit transactions built from the client and service point visits and zone
 * times, with an amount.
 */
namespace Belvinix.Core.Composite.Stirrup.Determination
{
    using System;

    using Belvinix.Common;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.PaidZones;
    using Belvinix.Core.Data.Model.PlaceBooking;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Data.Model.Tariffs;

    using BLToolkit.Data;

    using Geography = Belvinix.Core.Data.Model.Misc.Geography;

    public interface IDecideExitTransactionMaker
    {
        void StartMt(ServicePoint sp, bool isOffline, Geography geography, bool fromClient);

        void AdditionalDbAction(Action<DbManager> additionalAction);

        TransactionStack Ts { get; }

        void AttendantZeroMoneyTran(ServicePoint sp, DateTime enterTime);

        void ZeroMoneyTran(ServicePoint sp, DateTime enterTime);

        void AdditionalBookingPayTransactions(ServicePoint sp, DateTime exitTime, BookingAccountStock bas,
            ServicePoint servicePoint, AnonimousBookingAccountStock aBas, bool isOffline);

        void RegisterMoneyMove(ServicePoint sp, bool isOffline, PriceStack upPayPriceStack,
            MoneyNotEnoughPolitics mp, PriceContext upPayPriceContext, bool expectClose);

        void ExitTransactions(ServicePoint sp, PaidZoneVisit foundClVisit, PaidZoneVisit foundSpVisit,
            decimal amount, PaidZoneTime foundSpZoneTime, PaidZoneTime foundClZoneTime);
    }
}
