using System;

namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Действие автомата: на входе, на выходе из состояния или при переходе.
    /// </summary>
    public class StateMachineAction
    {
        private readonly Action _method;

        /// <summary>
        /// Имя действия
        /// </summary>
        public string Name { get; private set; }

        public StateMachineAction(string name, Action method)
        {
            Name = name;
            _method = method;
        }

        /// <summary>
        /// Выполнить действие
        /// </summary>
        public void Execute()
        {
            _method();
        }
    }
}
