/*
 * WCF contract that delivers SkiExportData either per single operation or per batch.
 */
using System.ServiceModel;
using Belvinix.Common.Export;

namespace Belvinix.Common.Extensibility
{
    [ServiceContract]
    public interface ISkiNotificationService
    {
        [OperationContract]
        void OnOperation(SkiExportData operation);

        [OperationContract]
        void OnBatch(SkiExportData operation);
    }
}
