using System;

// Пространство имён SkiLease, а не StateMachine: IProcatMainLogicInput (Belvinix.Core.SkiLease) не подключает StateMachine.
namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// Строка (сканированный код или команда), пришедшая извне для экземпляра логики
    /// </summary>
    public class ExternalStringEventArgs : EventArgs
    {
        /// <summary>
        /// Идентификатор экземпляра, которому адресована строка
        /// </summary>
        public Guid InstanceId { get; private set; }

        /// <summary>
        /// Строка
        /// </summary>
        public string Data { get; private set; }

        public ExternalStringEventArgs(Guid instanceId, string data)
        {
            InstanceId = instanceId;
            Data = data;
        }
    }
}
