using System.ServiceModel;

namespace ALVITIA.Common.ControlService
{
    /// <summary>
    /// Служба контроля: клиент (панель мониторинга) подписывается на сообщения о состоянии
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IControlServiceCallback))]
    public interface IControlService
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe();
    }

    /// <summary>
    /// Обратный вызов клиента службы контроля
    /// </summary>
    public interface IControlServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void MonitorInfo(ControlMessage message);
    }
}
