using System.ComponentModel;
using System.ServiceModel;
using BLToolkit.EditableObjects;

namespace Belvinix.Common.Misc
{
    
    /// <summary>
    /// Выполняемый модуль
    /// </summary>
    public enum SkiModule
    {
        /// <summary>
        /// Belvinix сервер
        /// </summary>
        [Description("Belvinix Сервер")]
        BelvinixServer,

        /// <summary>
        /// Fabrics сервер
        /// </summary>
        [Description("Сервер планирования")]
        FabricsServer,

        /// <summary>
        /// Kernel сервер
        /// </summary>
        [Description("Ядро")]
        KernelServer,

        /// <summary>
        /// Application мобильное приложение
        /// </summary>
        [Description("Мобильное приложение")]
        MobileApplication,

        /// <summary>
        /// PublishService
        /// </summary>
        [Description("Служба сбора данных")]
        PublishService,

        /// <summary>
        /// Монитор скоростей
        /// </summary>
        [Description("Монитор скоростей")]
        SpeedMonitor,

        /// <summary>
        /// Placement сервер
        /// </summary>
        [Description("Сервер размещения")]
        PlacementServer,

        /// <summary>
        /// Client клиент
        /// </summary>
        [Description("Клиент СКИ")]
        Client,

        /// <summary>
        /// Сервер архивных схем
        /// </summary>
        [Description("Сервер архивных схем")]
        ArchiveSchemaServer,

        /// <summary>
        /// Диспетчер
        /// </summary>
        [Description("Диспетчер")]
        Dispatcher,

        /// <summary>
        /// Неизвестно
        /// </summary>
        [Description("Неизвестно")]
        Unknown,

        /// <summary>
        /// AccommodationServer сервер
        /// </summary>
        [Description("Сервер размещения")]
        AccommodationServer,

        /// <summary>
        /// PoligonOrderService сервер
        /// </summary>
        [Description("СПО")]
        PoligonOrderService
    }
}
