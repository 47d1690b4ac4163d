using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Belvinix.Core.SkiLease.StateMachine
{
    /// <summary>
    /// Активный конечный автомат: триггеры ставятся в очередь и обрабатываются по порядку
    /// собственным потоком автомата.
    /// </summary>
    public class ActiveStateMachine
    {
        /// <summary>
        /// Имя уведомления о входе в состояние (данные - имя состояния)
        /// </summary>
        public const string EnterStateEventName = "EnterState";

        private readonly Dictionary<string, State> _stateList;
        private Thread _worker;
        private CancellationTokenSource _cancel;

        /// <summary>
        /// События автомата: уведомления (Notification) о входе в состояние и от действий,
        /// системные (System) о триггерах без перехода и об ошибках переходов
        /// </summary>
        public event EventHandler<StateMachineEventArgs> StateMachineEvent;

        /// <summary>
        /// Идентификатор экземпляра автомата
        /// </summary>
        public Guid InstanceId { get; private set; }

        /// <summary>
        /// Очередь триггеров
        /// </summary>
        public BlockingCollection<Trigger> TriggerQueue { get; private set; }

        /// <summary>
        /// Текущее состояние
        /// </summary>
        public State CurrentState { get; private set; }

        /// <summary>
        /// Состояние работы автомата
        /// </summary>
        public EngineState StateMachineEngine { get; private set; }

        /// <param name="stateList">Состояния: имя -> состояние</param>
        /// <param name="queueCapacity">Ёмкость очереди триггеров</param>
        public ActiveStateMachine(Dictionary<string, State> stateList, int queueCapacity)
        {
            _stateList = stateList;
            InstanceId = Guid.NewGuid();
            TriggerQueue = new BlockingCollection<Trigger>(queueCapacity);
            StateMachineEngine = EngineState.Stopped;
        }

        /// <summary>
        /// Переводит автомат в начальное состояние и выполняет его действия на входе
        /// </summary>
        public void Initialize()
        {
            StateMachineEngine = EngineState.Initialized;
            EnterState(_stateList.Values.First(s => s.IsDefaultState));
        }

        /// <summary>
        /// Запускает поток обработки очереди триггеров
        /// </summary>
        public void Start()
        {
            if (_cancel != null)
                return;
            _cancel = new CancellationTokenSource();
            var token = _cancel.Token;
            _worker = new Thread(() => WorkQueue(token)) { IsBackground = true, Name = "ActiveStateMachine " + InstanceId };
            StateMachineEngine = EngineState.Running;
            _worker.Start();
        }

        /// <summary>
        /// Останавливает поток обработки; необработанные триггеры остаются в очереди
        /// </summary>
        public void Stop()
        {
            if (_cancel == null)
                return;
            StateMachineEngine = EngineState.Stopped;
            _cancel.Cancel();
            _cancel = null;
            // Из действия автомата (его же поток) ждать своего завершения нельзя
            if (Thread.CurrentThread != _worker)
                _worker.Join();
        }

        /// <summary>
        /// Уведомление (Notification) от имени автомата
        /// </summary>
        public void RaiseStateMachineNotification(string eventName, string eventInfo)
        {
            RaiseStateMachineEvent(eventName, eventInfo, StateMachineEventType.Notification);
        }

        private void RaiseStateMachineEvent(string eventName, string eventInfo, StateMachineEventType eventType)
        {
            var handler = StateMachineEvent;
            if (handler != null)
                handler(this, new StateMachineEventArgs(eventName, eventInfo, eventType));
        }

        private void WorkQueue(CancellationToken token)
        {
            try
            {
                foreach (var trigger in TriggerQueue.GetConsumingEnumerable(token))
                    EnterTrigger(trigger);
            }
            catch (OperationCanceledException)
            {
                // автомат остановлен
            }
        }

        /// <summary>
        /// Выполняет переход текущего состояния по триггеру. Триггер без перехода и ошибка перехода
        /// сообщаются системным событием; при ошибке до смены состояния автомат остаётся в исходном.
        /// </summary>
        private void EnterTrigger(Trigger trigger)
        {
            var transition = CurrentState.StateTransitionList.Values.FirstOrDefault(t => t.TriggerName == trigger.Name);
            if (transition == null)
            {
                RaiseStateMachineEvent(trigger.Name,
                    String.Format("В состоянии {0} нет перехода по триггеру {1}", CurrentState.StateName, trigger.Name),
                    StateMachineEventType.System);
                return;
            }
            try
            {
                ExecuteTransition(transition);
            }
            catch (Exception e)
            {
                RaiseStateMachineEvent(transition.Name,
                    String.Format("Ошибка перехода {0} в состоянии {1}: {2}", transition.Name, CurrentState.StateName, e.Message),
                    StateMachineEventType.System);
            }
        }

        private void ExecuteTransition(Transition transition)
        {
            if (transition.Guards != null && !transition.Guards.All(g => g()))
                return;
            // Переход в то же состояние выполняет только свои действия, без выхода и входа
            if (transition.SourceStateName == transition.TargetStateName)
            {
                ExecuteActions(transition.TransitionActions);
                return;
            }
            ExecuteActions(CurrentState.ExitActions);
            ExecuteActions(transition.TransitionActions);
            EnterState(_stateList[transition.TargetStateName]);
        }

        private void EnterState(State state)
        {
            CurrentState = state;
            ExecuteActions(state.EntryActions);
            RaiseStateMachineNotification(EnterStateEventName, state.StateName);
        }

        private static void ExecuteActions(List<StateMachineAction> actions)
        {
            if (actions == null)
                return;
            foreach (var action in actions)
                action.Execute();
        }
    }
}
