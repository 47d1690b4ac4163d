/*
 * Sells a client's exit from a paid zone and charges for the visit. With an activity id and a
 * booking access type, the work goes to FullPaidZoneExit. Otherwise it starts a master transaction
 * and records the exit. It then moves the visit duration from the desk's time stock for the zone
 * to the client's, and passes the decided price, discount, bonus and abonement data to
 * ClientPayActivity. As in the entry sale, the transaction is provided here only when the stack
 * was created here.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using System.Linq;
    using Belvinix.Common;
    using Belvinix.Common.Misc.Extensions.System;
    using Belvinix.Core.Composite.Stirrup.AllInOne;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.PaidZones;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Goods;
    using Belvinix.Core.Transaction;
    using Belvinix.Common.Misc.JetBrains.Annotations;


    public class SellPaidZoneExit
    {

        public static void Sell(
            [NotNull] ref TransactionStack ts,
            [NotNull] ServicePoint sp, [CanBeNull] SuperAccount client,
            [NotNull] PaidZone zone, PaidZoneDecideResult zoneDecideResult,
            [CanBeNull] SuperAccount discountSource, bool canAddBonuses, decimal bonusAmountToAdd, decimal bonusAmountToPay, MoneyNotEnoughPolitics moneyNotEnoughPolitics, decimal moneyAmountToPay,
            DateTime operationTime, bool isOffline, Data.Model.Misc.Geography currentPlace, decimal attendantAmount,
            int placeId = 0, int activityId = 0, Data.Model.Seller.ICheckDetailId goods = null, bool expectClose = false)
        {
            if (activityId != 0 && zoneDecideResult.BookingAccessType != null)
            {
                FullPaidZoneExit.Sell(sp, client, zone, operationTime, isOffline, currentPlace, placeId, activityId, ts, expectClose: expectClose);
                return;
            }

            // A default time becomes now, and the discount source falls back to the client when
            // none is given.
            operationTime = operationTime != default(DateTime) ? operationTime : DateTimeExtensions.Now;
            discountSource = discountSource ?? client;

            var externalTs = ts != null;
            if (ts == null)
            {
                ts = new TransactionStack();
            }

            TransactionController.StartMasterTransaction(ts, sp, sp.SuperAccount, client, currentPlace, operationTime, isOffline, goods: goods);
            ts.CurrentPlace = currentPlace;
            var paidZoneVisitResult = PaidZoneVisitActivity.ExitZone(sp, zone, client, true, operationTime, isOffline, ts, attendantAmount);
            var clientEnter = paidZoneVisitResult.ClientVisit;
            // The exit step may shift the operation time; the time transfer and the payment below
            // use the shifted value.
            operationTime = paidZoneVisitResult.NewOperationTime;

            var spTime = sp.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);
            // The rights check yields the client's matching time stock, which becomes the target
            // of the duration transfer.
            var spTimeResult = spTime.AssertSpRights<PaidZoneTime>(null, sp, client);
            var clientTime = spTimeResult.FoundClientStock;
            TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, spTime, clientTime, zoneDecideResult.VisitDuration, operationTime, isOffline);

            var priceContext = zoneDecideResult.PriceContext;
            var priceStack = zoneDecideResult.PriceStack;
            var discount = zoneDecideResult.DiscountAmount;


            decimal ef = 0;

            // When closing is expected, the second values of the client's pledge-card pairs are
            // summed and passed as the payment's overdraft; for example, cards with 100 and 50
            // give 150. Otherwise the overdraft is 0.
            if (expectClose)
            {
                ef = client.GetPledgeCards().Sum(a => a.Item2);
            }

            // The abonement subtractions go with increaseAbonementLimits set, together with the
            // visit's enter time.
            MeansOfPay.ServicePointActivities.ClientPayActivity.ClientPay(ts, operationTime,
                clientEnter.EnterTime,
                sp, client, priceContext, priceStack, discountSource, null, null, DiscountSource.ClientStock, discount,
                canAddBonuses, bonusAmountToAdd, bonusAmountToPay,
                moneyNotEnoughPolitics, moneyAmountToPay,
                isOffline, zoneDecideResult.AbonementSubstracts, increaseAbonementLimits: true, overdraft: ef);

            if (!externalTs)
            {
                TransactionController.ProvideTransaction(ts, false);
            }
        }

    }
}
