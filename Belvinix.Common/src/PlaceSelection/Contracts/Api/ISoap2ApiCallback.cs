using System;
using System.ServiceModel;
using System.Collections.Generic;
using Belvinix.Common.PlaceSelection.Contracts.Api.Callback.Objects;

namespace Belvinix.Common.PlaceSelection.Contracts.Api
{
    /// <summary>
    /// Callback-интерфейс из Sopap#2. Обязательно вынести явно т.к. он unreachable из ISoap2Api
    /// </summary>
    [ServiceContract]
    public interface ISoap2ApiCallback
    {
        /// <summary>
        /// Callback для асинхронных операций
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Notify(string msg);

        /// <summary>
        /// Оповещение о приближении отключения сервиса из-за технологических работ
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void PeriodNotification(string msg);

        /// <summary>
        /// Метод для оповещения клиента об изменении картины статусов мест
        /// </summary>
        [OperationContract]
        void PlacesStatusChanged(List<PlaceStatusChange> newStatusObjects);

         /// <summary>
        /// Метод для оповещения клиента об изменении картины статусов мест
        /// </summary>
        [OperationContract(AsyncPattern = true)]
		IAsyncResult BeginPlacesStatusChanged(List<PlaceStatusChange> newStatusObjects, AsyncCallback callback, object asyncState);
        /// <summary>
        /// WCF pairs this End method with BeginPlacesStatusChanged by name, so both must keep the
        /// same suffix and parameter list.
        /// </summary>
        void EndPlacesStatusChanged(IAsyncResult result);
    }
}
