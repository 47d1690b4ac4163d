using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Belvinix.Core.SkiLease.StateMachine;
using Belvinix.Core.SkiLease;

namespace Belvinix.Core
{
    /// <summary>
    /// Объект синхронизации
    /// </summary>
    public class StupidSync
    {
        /// <summary>
        /// Таймаут ожидания работы рабочего процесса
        /// </summary>
        public readonly TimeSpan WaitTimeout = new TimeSpan(0, 1, 0); // 60 sec

        /// <summary>
        /// Stop signals are created for each instance but are never set in this class, so a wait
        /// ends only through the idle signal or the timeout.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, AutoResetEvent>
            _waitHandlesWfStop = new ConcurrentDictionary<Guid, AutoResetEvent>();

        private readonly ConcurrentDictionary<Guid, AutoResetEvent>
            _waitHandlesWfIdle = new ConcurrentDictionary<Guid, AutoResetEvent>();

        /// <summary>
        /// Добавляет ссылку на объект синхронизации. На данный момент сделано с предположением
        /// что объект только один и абсолютно немасштабируемый.
        /// </summary>
        /// <param name="instance">Описание активного процесса</param>
        public void Add(ProcatMainLogicCode instance)
        {
            instance.StateMachineEvent += InstanceStateMachineEvent;
            // The handles must exist before the first state machine event, because the event
            // handler only sets a signal that is already registered.
            GetWaitHandles(instance.InstanceId); // ensure for _waitHandlesWfIdle field
        }

        /// <summary>
        /// Обработчик событий работы процесса.
        /// </summary>
        /// <param name="sender">Машина состояний процесса</param>
        /// <param name="e">Данные события</param>
        private void InstanceStateMachineEvent(object sender, StateMachineEventArgs e)
        {
            switch (e.EventType)
            {
                case StateMachineEventType.Notification:
                    var astm = sender as ActiveStateMachine;
                    if (astm != null)
                    {
                        var instanceId = astm.InstanceId;
                        AutoResetEvent stupidSync;
                        // Events for instances never passed to Add are ignored.
                        if (_waitHandlesWfIdle.TryGetValue(instanceId, out stupidSync))
                        {
                            var curState = astm.CurrentState;
                            var isIdle = curState.IsNeedSync;
                            var curStateName = curState.StateName;
                            // The signal fires when the current state needs sync or on an explicit
                            // NotifySync notification.
                            if (isIdle || e.EventName == "NotifySync")
                            {
                                // AutoResetEvent releases one waiter and then resets, so each
                                // AssertIdle call consumes one idle notification.
                                stupidSync.Set();
                            }
                        }

                    }
                    else
                    {
                        // Notification events must come from an ActiveStateMachine; any other
                        // sender fails loudly.
                        throw new InvalidOperationException("sender is not an ActiveStateMachine!");
                    }
                    break;
            }
        }

        /// <summary>
        /// Ассерт idle котстояния. Вешает тест на таймаут по умолчанию, если не включен дебаггер
        /// </summary>
        public void AssertIdle(Guid instanceId)
        {
            var waitHandles = GetWaitHandles(instanceId);
            bool isDebugger = Debugger.IsAttached;
            // With a debugger attached the wait has no timeout, so stepping through a workflow
            // does not fail the test.
            int ret = isDebugger
                          ? WaitHandle.WaitAny(waitHandles)
                          : WaitHandle.WaitAny(waitHandles, WaitTimeout, true);
            if (ret == WaitHandle.WaitTimeout)
            {
                // WaitAny returns WaitTimeout only on timeout; any other return is the index of
                // the signalled handle.
                throw new TimeoutException(String.Format("Рабочий процесс не отработал за {0:F} сек.", WaitTimeout.TotalSeconds));
            }
        }

        /// <summary>
        /// Находит или создает сигналы для wf по идентификатору процесса 
        /// </summary>
        /// <param name="instanceId">Идентификатор процесса</param>
        /// <returns>Сигналы в обработчике</returns>
        private WaitHandle[] GetWaitHandles(Guid instanceId)
        {
            AutoResetEvent stop;
            // TryGetValue followed by TryAdd can race. A losing thread keeps its own event, which
            // is never stored and so never gets signalled.
            if (!_waitHandlesWfStop.TryGetValue(instanceId, out stop))
            {
                stop = new AutoResetEvent(false);
                _waitHandlesWfStop.TryAdd(instanceId, stop);
            }
            AutoResetEvent idle;
            if (!_waitHandlesWfIdle.TryGetValue(instanceId, out idle))
            {
                idle = new AutoResetEvent(false);
                _waitHandlesWfIdle.TryAdd(instanceId, idle);
            }
            // The order stop, then idle, matters: WaitAny returns the lowest index when both
            // handles are set.
            return new WaitHandle[] { stop, idle };
        }
    }
}
