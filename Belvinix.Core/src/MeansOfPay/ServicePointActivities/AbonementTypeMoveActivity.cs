/*
 * Sells a new abonement of a service point's abonement type to a client. Rights are asserted
 * first. A new abonement is then built, activated at the sale time and optionally adjusted by the
 * caller. Last, it is queued as a one-unit double-sided move from the service point's type stock
 * to the new abonement.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Transaction;
    using Belvinix.Core.MeansOfPay;
    using Belvinix.Common.Misc.Extensions.System;
    using System;
    public class AbonementTypeMoveActivity
    {
        public static AssertSpRightsAndCreateResult<AbonementTypeStock, Abonement> RegisterAbonementMove(TransactionStack transactionStack, AbonementTypeStock servicePointAbonementType, AbonementTypeStock clientAbonementType, ServicePoint servicePoint, SuperAccount client, DateTime operationTime, DateTime? sellTime, decimal abonementAmount, System.Collections.Generic.List<TimingSchedule> timingSchedules, bool isOffline, Action<Abonement> initAbonement)
        {
            // The rights check runs with CheckRightParam.UseExisting. The service-point stock it
            // finds, not the argument, becomes the transaction source.
            AssertSpRightsResult<AbonementTypeStock> result = SellerExtensions.AssertSpRights(servicePointAbonementType, clientAbonementType, servicePoint, client, CheckRightParam.UseExisting, null, null);
            Abonement abonement = CreateAbonementActivity.Create(servicePointAbonementType.AbonementType, abonementAmount, client, timingSchedules);
            // Activation uses sellTime when it is set and operationTime otherwise. The transaction
            // below always uses operationTime, so a sale recorded later can still start at the
            // real sale moment.
            TryActivateActivity.TryActivate(abonement, ((sellTime) != null) ? sellTime.GetValueOrDefault() : operationTime, false, false);
            // initAbonement runs after activation and before queuing, so the caller's changes are
            // made before the abonement is placed on the stack.
            if (initAbonement != null)
            {
                initAbonement(abonement);
            }
            TransactionController.AddToStack(transactionStack, servicePoint, TransactionType.DoubleSided, result.FoundSpStock, abonement, 1M, operationTime, isOffline, false, null, null);
            // The result bundles the new abonement with both stocks found by the rights check.
            return new AssertSpRightsAndCreateResult<AbonementTypeStock, Abonement>
            {
                Created = abonement,
                FoundClientStock = result.FoundClientStock,
                FoundSpStock = result.FoundSpStock
            };
        }
    }
}
