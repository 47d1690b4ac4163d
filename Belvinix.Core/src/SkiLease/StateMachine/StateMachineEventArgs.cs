using System;

namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Данные события автомата
    /// </summary>
    public class StateMachineEventArgs : EventArgs
    {
        /// <summary>
        /// Имя события
        /// </summary>
        public string EventName { get; private set; }

        /// <summary>
        /// Данные события
        /// </summary>
        public string EventInfo { get; private set; }

        /// <summary>
        /// Тип события
        /// </summary>
        public StateMachineEventType EventType { get; private set; }

        public StateMachineEventArgs(string eventName, string eventInfo, StateMachineEventType eventType)
        {
            EventName = eventName;
            EventInfo = eventInfo;
            EventType = eventType;
        }
    }
}
