using System.ServiceModel;
using System.ServiceModel.Channels;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Requests;
using Belvinix.Common.PlaceSelection.Contracts.Api.Common.Responses;

namespace Belvinix.Common.PlaceSelection.Contracts.Api
{
    /// <summary>
    /// Первая sopap-версия API
    /// </summary>
    [ServiceContract]
    public interface ISoap1Api
    {
        /// <summary>
        /// Получить доступные для продажи схемы. Смысл данного метода - предоставить информацию по доступным
        /// для продажи схемам, т.е. тем, которые имеются в наличии и не были удалены или изменены до неактуального состояния.
        /// </summary>
        [OperationContract]
        GetActivityPlaceSchemesResponse GetActivityPlaceSchemes(GetActivityPlaceSchemesRequest request);

        /// <summary>
        /// Получить доступные для продажи схемы. Смысл данного метода - предоставить информацию по доступным
        /// для продажи схемам, т.е. тем, которые имеются в наличии и не были удалены или изменены до неактуального состояния.
        /// В данном случае, информация по схемам претерпевает проекцию согласно параметрам в запросе.
        /// </summary>
        [OperationContract]
        GetActivityPlaceSchemesResponse GetActivityPlaceSchemesProjection(GetActivityPlaceSchemesProjectionRequest request);

        /// <summary>
        /// Получить модель запрошенной схемы.
        /// </summary>
        [OperationContract]
        GetPlaceSchemeResponse GetPlaceScheme(GetPlaceSchemeRequest request);

        /// <summary>
        /// Выбор места сервисом. Взятие указанного места на статус "продажа" - в таком случае,
        /// "своим" местом, которое обрабатывается в данном случае - является это место.
        /// </summary>
        [OperationContract]
        SelectPlaceResponse SelectPlace(SelectPlaceRequest request);

        /// <summary>
        /// Перевод указанных мест в статус "Зарезервированные òåêóùèì ïîëüçîâàòåëåì. Данный метод исходит из того, что ранее
        /// уже был отправлен запрос на резервацию мест согласно разделу 2.9.2 документа "API - международная авторизация v.11"
        /// </summary>
        [OperationContract]
        ReservePlacesResponse ReservePlaces(ReservePlacesRequest request);

        /// <summary>
        /// Получить данные по стартовым схемам, сеансам для камерной инициализации
        /// </summary>
        [OperationContract]
        InitializationDataResponse GetInitializationData(InitializationDataRequest request);

        /// <summary>
        /// Оповещение сервера об успешной резервации мест - после чего с ними происходят мероприятия по продаже
        /// </summary>
        [OperationContract]
        ServiceResponse NotifyReservation(ReservePlacesRequest request);

        /// <summary>
        /// Проверка доступности сервера по ping'у.
        /// </summary>
        [OperationContract]
        void Ping();
    }
}
