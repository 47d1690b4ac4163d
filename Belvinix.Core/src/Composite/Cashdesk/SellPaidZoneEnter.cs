/*
 * Sells a client's entry into a paid zone. When an activity id is given and the decide result has
 * a booking access type, the whole job goes to FullPaidZoneEnter. Otherwise it starts a master
 * transaction and records the zone entry. Unless the visit is an attendant pass, it checks the
 * client's money against the price stack's overdraft, and then it checks abonements. It provides
 * the transaction only when it created the stack itself; a stack passed in is left for the caller.
 */
using Belvinix.Core.Composite.Stirrup.AllInOne;
using System;
using BLToolkit.Data;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Goods;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.Composite.Cashdesk
{
    public class SellPaidZoneEnter
    {
        public static void Sell(ServicePoint sp, SuperAccount client,
            PaidZone zone, PaidZoneDecideResult paidZoneDecideResult,
            decimal moneyNeedToEnter,
            bool isNeedCheckMoney, DateTime operationTime, bool isOffline, Data.Model.Misc.Geography geography, ref TransactionStack ts, decimal attendantAmount,
            int placeId = 0, int activityId = 0, Data.Model.Seller.ICheckDetailId goods = null)
        {
            if (activityId != 0 && paidZoneDecideResult.BookingAccessType != null)
            {
                FullPaidZoneEnter.Sell(sp, client, operationTime, isOffline, geography, placeId, activityId, zone, ts);
                return;
            }

            // A default operation time falls back to now for the zone entry, while the master
            // transaction still gets the original value.
            var now = operationTime == default(DateTime) ? DateTimeExtensions.Now : operationTime;

            // Whether the stack came from outside decides who provides it at the end.
            var externalTs = ts != null;
            if (ts == null)
            {
                ts = new TransactionStack();
            }

            TransactionController.StartMasterTransaction(ts, sp, sp.SuperAccount, client,
                geography,
                operationTime, isOffline, goods: goods);

            var paidZoneVisitResult = PaidZoneVisitActivity.EnterZone(sp, zone, client, true, now, isOffline, ts, attendantAmount);
            var attendantPass = paidZoneVisitResult.IsAttendantPass;

            var clientMoney = client.Money;

            if (isNeedCheckMoney)
            {
                if (attendantPass == false)
                {
                    // A missing price stack counts as zero overdraft.
                    var ovd = paidZoneDecideResult.PriceStack == null ? 0 : paidZoneDecideResult.PriceStack.Overdraft;
                    MoneyEnoughTerminator.AssertStockEnough(clientMoney, ovd, moneyNeedToEnter, 0, true, ts, true);
                }
            }

            AbonementController.CheckAbonements(client, sp, paidZoneDecideResult.AbonementSubstracts);


            if (!externalTs)
            {
                TransactionController.ProvideTransaction(ts, false);
            }
        }



    }
}
