/*
 * Duplex WCF contract: clients call one-way Connect and Disconnect with a ServiceRequest, and the
 * service pushes notifications back through ISoap2ApiCallback.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses;

namespace Belvinix.Common.PlaceSelection.Contracts.Api
{
    /// <summary>
    /// Раздвоенный sopap-сервис API
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ISoap2ApiCallback))]
    public interface ISoap2Api
    {
        /// <summary>
        /// One-way, so the caller gets no reply or fault back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Connect(ServiceRequest request);

        [OperationContract(IsOneWay = true)]
        void Disconnect(ServiceRequest request);
    }
}
