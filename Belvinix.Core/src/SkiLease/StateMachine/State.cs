using System.Collections.Generic;

namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Состояние автомата с его переходами и действиями на входе и выходе.
    /// </summary>
    public class State
    {
        /// <summary>
        /// Имя состояния
        /// </summary>
        public string StateName { get; private set; }

        /// <summary>
        /// Переходы из состояния: имя перехода -> переход
        /// </summary>
        public Dictionary<string, Transition> StateTransitionList { get; private set; }

        /// <summary>
        /// Действия на входе в состояние (null - без действий)
        /// </summary>
        public List<StateMachineAction> EntryActions { get; private set; }

        /// <summary>
        /// Действия на выходе из состояния (null - без действий)
        /// </summary>
        public List<StateMachineAction> ExitActions { get; private set; }

        /// <summary>
        /// Начальное состояние автомата
        /// </summary>
        public bool IsDefaultState { get; private set; }

        /// <summary>
        /// В этом состоянии автомат ждёт ввода: уведомления в нём сигналят синхронизации (StupidSync)
        /// </summary>
        public bool IsNeedSync { get; private set; }

        /// <summary>
        /// Приоритеты триггеров: номер -> имя триггера. Для неоднозначного кода берётся триггер с меньшим номером.
        /// </summary>
        public Dictionary<int, string> PreferredTriggerOrder { get; private set; }

        public State(string stateName, Dictionary<string, Transition> stateTransitionList,
            List<StateMachineAction> entryActions, List<StateMachineAction> exitActions,
            bool isDefaultState, bool isNeedSync)
        {
            StateName = stateName;
            StateTransitionList = stateTransitionList;
            EntryActions = entryActions;
            ExitActions = exitActions;
            IsDefaultState = isDefaultState;
            IsNeedSync = isNeedSync;
            PreferredTriggerOrder = new Dictionary<int, string>();
        }
    }
}
