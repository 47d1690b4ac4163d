/*
 * Returns a client's abonement to a service point. It resolves the service point's stock for the
 * abonement's type, marks the abonement inactive and queues a double-sided move of one unit from
 * the abonement into that stock. The move is only queued on the transaction stack passed in.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Common.Misc;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.ServicePoints.Base;
    using Belvinix.Core.Properties;
    using Belvinix.Core.Transaction;
    public class AbonementMoveActivity
    {
        public static void Return(TransactionStack transactionStack, ServicePoint servicePoint, SuperAccount superAccount, Abonement clientAbonement, AbonementTypeStock servicePointAbonementTypeStock, AbonementTypeStock clientAbonementTypeStock, System.DateTime operationTime, bool isOffline)
        {
            // A stock supplied by the caller is used as is; otherwise the service point is
            // searched for a stock whose primary property is the abonement's type.
            if (servicePointAbonementTypeStock == null)
            {
                servicePointAbonementTypeStock = servicePoint.FindAccountStockWithPrimaryProperty<AbonementTypeStock>(clientAbonement.AbonementType, null);
            }
            if (servicePointAbonementTypeStock == null)
            {
                // Throwing here, before IsActive is changed, leaves the abonement active and
                // queues nothing when the service point has no stock for the type.
                throw new RightNotExistException(string.Format(Belvinix.Core.Data.Model.Properties.Resources.CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredLong, clientAbonement.AbonementType.GetAuditName()), string.Format(Belvinix.Core.Data.Model.Properties.Resources.CheckServicePointRightActivity_AssertSpRights_SpInNotConfiguredShort, clientAbonement.AbonementType.GetAuditName()));
            }
            clientAbonement.IsActive = false;
            // The source is the abonement and the destination is the service point's type stock,
            // so the single item goes back to the service point.
            TransactionController.AddToStack(transactionStack, servicePoint, TransactionType.DoubleSided, clientAbonement, servicePointAbonementTypeStock, 1M, operationTime, isOffline, false, null, null);
        }
    }
}
