using System;
using System.Collections.Generic;

namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Переход из исходного состояния в целевое по триггеру.
    /// </summary>
    public class Transition
    {
        /// <summary>
        /// Имя перехода
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Исходное состояние
        /// </summary>
        public string SourceStateName { get; private set; }

        /// <summary>
        /// Целевое состояние
        /// </summary>
        public string TargetStateName { get; private set; }

        /// <summary>
        /// Условия перехода: переход выполняется, только если все они истинны (null - без условий)
        /// </summary>
        public List<Func<bool>> Guards { get; private set; }

        /// <summary>
        /// Действия перехода (null - без действий)
        /// </summary>
        public List<StateMachineAction> TransitionActions { get; private set; }

        /// <summary>
        /// Имя триггера, запускающего переход
        /// </summary>
        public string TriggerName { get; private set; }

        public Transition(string name, string sourceStateName, string targetStateName, string triggerName)
            : this(name, sourceStateName, targetStateName, null, null, triggerName)
        {
        }

        public Transition(string name, string sourceStateName, string targetStateName,
            List<Func<bool>> guards, List<StateMachineAction> transitionActions, string triggerName)
        {
            Name = name;
            SourceStateName = sourceStateName;
            TargetStateName = targetStateName;
            Guards = guards;
            TransitionActions = transitionActions;
            TriggerName = triggerName;
        }
    }
}
