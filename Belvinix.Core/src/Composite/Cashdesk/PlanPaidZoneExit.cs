/*
 * Plans a client's exit from a paid zone on the given transaction stack: it starts the master
 * transaction, asks PaidZoneVisitActivity to plan the exit at the operation time, and then checks
 * the service point's rights on its time stock for that zone.
 */
namespace Belvinix.Core.Composite.Cashdesk
{
    using System;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.PaidZones;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Goods;

    public class PlanPaidZoneExit
    {
        public static void DoPlanExit(TransactionStack ts, SuperAccount client,
            ref DateTime operationTime,
            ServicePoint sp, PaidZone zone, bool isOffline, ICheckDetailId goods = null)
        {
            var spAccount = sp.SuperAccount;

            TransactionController.StartMasterTransaction(ts, sp, spAccount, client, null, operationTime, false, null,
                goods);
            var result = PaidZoneVisitActivity.PlanExitZone(sp, zone, client, true, operationTime, isOffline, ts);
            // The ref parameter carries the planning step's new time back to the caller, so the
            // caller's later steps use the same moment.
            operationTime = result.NewOperationTime;

            
            var spZoneStock = sp.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);
            var spZoneResult = spZoneStock.AssertSpRights((PaidZoneTime)null, sp, client);
        }
    }
}
