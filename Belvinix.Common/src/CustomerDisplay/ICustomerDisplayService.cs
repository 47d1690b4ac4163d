/*
 * Defines the WCF service contract for a customer display. Callers push a check entry to it,
 * switch its screen between the ServiceState modes, and pick which place scheme to show for a
 * schedule. ServiceState values get localized captions through LocalizedEnumConverter, so they can
 * be shown as text.
 */
using System.ComponentModel;
using System.ServiceModel;
using ALVITIA.Common.Caption;
using Belvinix.Common.Captions;

namespace Belvinix.Common.CustomerDisplay
{
    [ServiceContract]
    public interface ICustomerDisplayService
    {
        [OperationContract]
        void RefrechCheckEntry(EntryDTO entry);
        /// <summary>
        /// Accepts one of the four ServiceState values declared below.
        /// </summary>
        [OperationContract]
        void ChangeState(ServiceState state);
        [OperationContract]
        void SetPlaceShowScheme(int scheduleId, int schemeId);
    }


    /// <summary>
    /// Состояние экрана КД           
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ServiceState 
    {
        /// <summary>
        /// Ожидания
        /// </summary>
        [Caption(typeof(ServiceStateCaptions), "StandBy")]
        StandBy, 
        /// <summary>
        /// Показ схемы мест
        /// </summary>
        [Caption(typeof(ServiceStateCaptions), "SchemeShow")]
        SchemeShow, 
        /// <summary>
        /// Показ чека
        /// </summary>
        [Caption(typeof(ServiceStateCaptions), "CheckShow")]
        CheckShow,
        /// <summary>
        /// Показ рекламы
        /// </summary>
        [Caption(typeof(ServiceStateCaptions), "AdvertisementShow")]
        AdvertisementShow
    };
}
