/*
 * Wraps delegate calls so that their exceptions are either swallowed or logged. The first group
 * catches any exception and returns default(R) or nothing. The second group extends
 * ILoggerProvider: it writes a begin entry, an end entry and any exception through
 * log.Logger.ToLog, then either returns a default (IgnoreException names) or rethrows (Exec and
 * Task names). Each arity overload captures its arguments in a parameterless lambda and forwards
 * it, so the real behaviour lives in ExecIgnoreException(Action), ExecIgnoreException<R>(Func<R>),
 * the two ExecInternal methods and the two TaskInternal methods. Task variants return at once and
 * run the work on a new thread for each call.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;

namespace System
{
    /// <summary>
    /// Расширнность для ILoggerProvider
    /// </summary>
    public static class Extensions
    {
        #region void ExecIgnoreException

        /// <summary>
        /// These overloads take no logger. Each binds its arguments into a closure and forwards to
        /// the Func&lt;R&gt; overload, so argument values are fixed at call time and the wrapped
        /// delegate runs synchronously on the caller's thread.
        /// </summary>
        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, T2, T3, T4, R>(Func<T1, T2, T3, T4, R> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // The lambda returns a value, so overload resolution picks
            // ExecIgnoreException<R>(Func<R>) rather than the Action overload.
            return ExecIgnoreException(
                () =>
                {
                    return op(p1, p2, p3, p4);
                });
        }

        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, T2, T3, R>(Func<T1, T2, T3, R> op, T1 p1, T2 p2, T3 p3)
        {
            return ExecIgnoreException(
                () =>
                {
                    return op(p1, p2, p3);
                });
        }

        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, T2, R>(Func<T1, T2, R> op, T1 p1, T2 p2)
        {
            return ExecIgnoreException(
                () =>
                {
                    return op(p1, p2);
                });
        }

        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, R>(Func<T1, R> op, T1 p1)
        {
            return ExecIgnoreException(
                () =>
                {
                    return op(p1);
                });
        }

        [DebuggerStepThrough]
        public static R ExecIgnoreException<R>(Func<R> op)
        {
            // The bare catch also takes exceptions that do not derive from Exception, so nothing
            // escapes this method.
            try
            {
                return op();
            }
            catch
            {
                // On failure the caller gets null for reference types, 0 for int and false for
                // bool, which cannot be told apart from a real result of that value.
                return default(R);
            }
        }

        /// <summary>
        /// The block lambda below has no return, so it binds to ExecIgnoreException(Action); no
        /// failure is reported in any form.
        /// </summary>
        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1, T2, T3, T4>(Action<T1, T2, T3, T4> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            ExecIgnoreException(() =>
            {
                op(p1, p2, p3, p4);
            });
        }

        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1, T2, T3>(Action<T1, T2, T3> op, T1 p1, T2 p2, T3 p3)
        {
            ExecIgnoreException(() =>
            {
                op(p1, p2, p3);
            });
        }

        /// <summary>
        /// Unlike the one-, three- and four-argument Action overloads, this one is an extension
        /// method, so it can also be called as op.ExecIgnoreException(a, b).
        /// </summary>
        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1, T2>(this Action<T1, T2> op, T1 p1, T2 p2)
        {
            ExecIgnoreException(() =>
            {
                op(p1, p2);
            });
        }

        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1>(Action<T1> op, T1 p1)
        {
            ExecIgnoreException(() =>
            {
                op(p1);
            });
        }

        /// <summary>
        /// This is the core of the Action group. It is an extension, so
        /// someAction.ExecIgnoreException() works, and the empty catch leaves no log entry or other
        /// trace of the failure.
        /// </summary>
        [DebuggerStepThrough]
        public static void ExecIgnoreException(this Action op)
        {
            try
            {
                op();
            }
            catch {
            }
        }
        #endregion

        #region Log Helpers

        // Методы расширения

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, T2, T3, T4, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, T4, R> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // Logger-bound value overloads pass doThrow false: the exception is logged by
            // ExecInternal and the caller receives default(R) instead.
            return ExecInternal(log, operation, () =>
                {
                    return op(p1, p2, p3, p4);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, T2, T3, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, R> op, T1 p1, T2 p2, T3 p3)
        {
            return ExecInternal(log, operation, () =>
                {
                    return op(p1, p2, p3);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, T2, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, R> op, T1 p1, T2 p2)
        {
            return ExecInternal(log, operation, () =>
                {
                    return op(p1, p2);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R ExecIgnoreException<T1, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, R> op, T1 p1)
        {
            return ExecInternal(log, operation, () =>
                {
                    return op(p1);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R ExecIgnoreException<R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<R> op)
        {
            // The parameterless Func is passed straight through, with no extra closure.
            return ExecInternal(log, operation, op, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R Exec<T1, T2, T3, T4, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, T4, R> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // Exec overloads pass doThrow true: the failure is logged first and then rethrown to
            // the caller with its original stack trace.
            return ExecInternal(log, operation, () =>
                {
                    return op(p1, p2, p3, p4);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R Exec<T1, T2, T3, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, R> op, T1 p1, T2 p2, T3 p3)
        {
            return ExecInternal(log, operation, () =>
                {
                    return op(p1, p2, p3);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R Exec<T1, T2, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, R> op, T1 p1, T2 p2)
        {
            return ExecInternal(log, operation, () =>
                {
                    return op(p1, p2);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R Exec<T1, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, R> op, T1 p1)
        {
            return ExecInternal(log, operation, () =>
                {
                    return op(p1);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static R Exec<R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<R> op)
        {
            return ExecInternal(log, operation, op, true);
        }

        // Без результата

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1, T2, T3, T4>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3, T4> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // Void overloads with doThrow false: a failure shows up only as a log entry, and the
            // call returns normally.
            ExecInternal(log, operation, () =>
                {
                    op(p1, p2, p3, p4);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1, T2, T3>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3> op, T1 p1, T2 p2, T3 p3)
        {
            ExecInternal(log, operation, () =>
                {
                    op(p1, p2, p3);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1, T2>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2> op, T1 p1, T2 p2)
        {
            ExecInternal(log, operation, () =>
                {
                    op(p1, p2);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void ExecIgnoreException<T1>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1> op, T1 p1)
        {
            ExecInternal(log, operation, () =>
                {
                    op(p1);
                }, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void ExecIgnoreException(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action op)
        {
            ExecInternal(log, operation, op, false);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Exec<T1, T2, T3, T4>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3, T4> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // Void overloads with doThrow true: the exception reaches the caller after being
            // logged.
            ExecInternal(log, operation, () =>
                {
                    op(p1, p2, p3, p4);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Exec<T1, T2, T3>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3> op, T1 p1, T2 p2, T3 p3)
        {
            ExecInternal(log, operation, () =>
                {
                    op(p1, p2, p3);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Exec<T1, T2>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2> op, T1 p1, T2 p2)
        {
            ExecInternal(log, operation, () =>
                {
                    op(p1, p2);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Exec<T1>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1> op, T1 p1)
        {
            ExecInternal(log, operation, () =>
                {
                    op(p1);
                }, true);
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Exec(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action op)
        {
            ExecInternal(log, operation, op, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, T2, T3, T4, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, T4, R> op, Action<R, Exception> callback, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // This returns at once. op runs on a new background thread, and afterwards callback
            // gets either (result, null) or (default(R), exception); it may be null. The exception
            // is not rethrown on the worker thread.
            TaskInternal(log, operation, () =>
                {
                    return op(p1, p2, p3, p4);
                }, callback, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, T2, T3, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, R> op, Action<R, Exception> callback, T1 p1, T2 p2, T3 p3)
        {
            TaskInternal(log, operation, () =>
                {
                    return op(p1, p2, p3);
                }, callback, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, T2, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, R> op, Action<R, Exception> callback, T1 p1, T2 p2)
        {
            TaskInternal(log, operation, () =>
                {
                    return op(p1, p2);
                }, callback, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, R> op, Action<R, Exception> callback, T1 p1)
        {
            TaskInternal(log, operation, () =>
                {
                    return op(p1);
                }, callback, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<R> op, Action<R, Exception> callback)
        {
            // The parameterless Func is passed without wrapping.
            TaskInternal(log, operation, op, callback, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void Task<T1, T2, T3, T4, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, T4, R> op, Action<R, Exception> callback, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // doThrow true makes the worker a foreground thread and rethrows the exception on it
            // after the callback. An unhandled exception on a worker thread ends the .NET process,
            // and the caller, having already returned, never sees it.
            TaskInternal(log, operation, () =>
                {
                    return op(p1, p2, p3, p4);
                }, callback, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void Task<T1, T2, T3, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, T3, R> op, Action<R, Exception> callback, T1 p1, T2 p2, T3 p3)
        {
            TaskInternal(log, operation, () =>
                {
                    return op(p1, p2, p3);
                }, callback, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void Task<T1, T2, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, T2, R> op, Action<R, Exception> callback, T1 p1, T2 p2)
        {
            TaskInternal(log, operation, () =>
                {
                    return op(p1, p2);
                }, callback, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void Task<T1, R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<T1, R> op, Action<R, Exception> callback, T1 p1)
        {
            TaskInternal(log, operation, () =>
                {
                    return op(p1);
                }, callback, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        public static void Task<R>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<R> op, Action<R, Exception> callback)
        {
            TaskInternal(log, operation, op, callback, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, T2, T3, T4>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3, T4> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // These are fire-and-forget Action variants with no callback. Completion and failure
            // are visible only through the log entries written by ExecInternal.
            TaskInternal(log, operation, () =>
                {
                    op(p1, p2, p3, p4);
                }, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, T2, T3>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3> op, T1 p1, T2 p2, T3 p3)
        {
            TaskInternal(log, operation, () =>
                {
                    op(p1, p2, p3);
                }, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1, T2>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2> op, T1 p1, T2 p2)
        {
            TaskInternal(log, operation, () =>
                {
                    op(p1, p2);
                }, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException<T1>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1> op, T1 p1)
        {
            TaskInternal(log, operation, () =>
                {
                    op(p1);
                }, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void TaskIgnoreException(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action op)
        {
            TaskInternal(log, operation, op, false);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Task<T1, T2, T3, T4>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3, T4> op, T1 p1, T2 p2, T3 p3, T4 p4)
        {
            // These are the same as the Action variants above, but the failure is rethrown on the
            // worker's foreground thread after logging.
            TaskInternal(log, operation, () =>
                {
                    op(p1, p2, p3, p4);
                }, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Task<T1, T2, T3>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2, T3> op, T1 p1, T2 p2, T3 p3)
        {
            TaskInternal(log, operation, () =>
                {
                    op(p1, p2, p3);
                }, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Task<T1, T2>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1, T2> op, T1 p1, T2 p2)
        {
            TaskInternal(log, operation, () =>
                {
                    op(p1, p2);
                }, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Task<T1>(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action<T1> op, T1 p1)
        {
            TaskInternal(log, operation, () =>
                {
                    op(p1);
                }, true);
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        public static void Task(this ALVITIA.Common.Log.ILoggerProvider log, string operation, Action op)
        {
            // Passed through without an extra closure.
            TaskInternal(log, operation, op, true);
        }

        // Внутренняя реализация

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        static void ExecInternal(ALVITIA.Common.Log.ILoggerProvider log, string operation, Action op, bool doThrow)
        {
            // The core for Action. Both log calls sit inside the try, so an exception from the
            // logger itself is handled the same way as one from op.
            try
            {
                log.Logger.ToLog(log, operation, "Begin call");
                op();
                // If this entry fails to write, op has already run fully, but the call is still
                // logged and treated as failed.
                log.Logger.ToLog(log, operation, "End call");
            }
            catch (Exception e)
            {
                // Each failure is logged here once, whether or not it is then rethrown, so callers
                // that rethrow should not log it again.
                log.Logger.ToLog(log, operation, e);
                // throw; without an operand keeps the original stack trace.
                if (doThrow) throw;
            }
        }

        /// <summary>
        /// Оболочка функции с исключением
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        static R ExecInternal<R>(ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<R> op, bool doThrow)
        {
            try
            {
                log.Logger.ToLog(log, operation, "Begin call");
                R res = op();
                // res is passed as a format argument, so its text form is produced by ToLog; a
                // null result is handed over as null.
                log.Logger.ToLog(log, operation, "End call, res = {0}", res);
                return res;
            }
            catch (Exception ee)
            {
                log.Logger.ToLog(log, operation, ee);
                if (doThrow) throw;
                // Reached only when doThrow is false; the caller gets default(R).
                return default(R);
            }
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        [DebuggerStepThrough]
        static void TaskInternal(ALVITIA.Common.Log.ILoggerProvider log, string operation, Action op, bool doThrow)
        {
            // The work runs on a new thread. The lambda ignores its parameter, and Start() passes
            // null. IsBackground is the inverse of doThrow: throwing variants get a foreground
            // thread that keeps the process alive until op finishes, while ignoring variants do
            // not hold the process open.
            new Thread(new ParameterizedThreadStart((object o) =>
            {
                // Logging and exception handling happen on the worker thread, so the caller's own
                // try blocks never see these exceptions.
                ExecInternal(log, operation, op, doThrow);
            })) { IsBackground = !doThrow }.Start();
        }

        /// <summary>
        /// Выполняет функцию в своем потоке
        /// </summary>
        /// <param name="op">Оператор</param>
        /// <param name="callback">Оператор, вызываемый по завершении</param>
        [DebuggerStepThrough]
        static void TaskInternal<R>(ALVITIA.Common.Log.ILoggerProvider log, string operation, Func<R> op, Action<R, Exception> callback, bool doThrow)
        {
            new Thread(new ParameterizedThreadStart((object o) =>
            {
                // Kept at default so that the failure path hands default(R) to the callback,
                // because the assignment below never completes.
                R res = default(R);
                try
                {
                    // This always uses true, even for ignoring variants, so the exception reaches
                    // the catch below and the callback is told of it; the caller's doThrow is
                    // applied only after that.
                    res = ExecInternal(log, operation, op, true);
                }
                catch (Exception e)
                {
                    // The exception has already been logged by ExecInternal; the callback runs on
                    // the worker thread before any rethrow.
                    if (callback != null) callback(res, e);
                    if (doThrow) throw;
                    // The return stops the success callback below from also running for a failed
                    // call.
                    return;
                }
                // This runs outside the try on the worker thread, so an exception from the
                // callback itself is not caught or logged here.
                if (callback != null) callback(res, null);
            })) { IsBackground = !doThrow }.Start();
        }

        #endregion
    }
}
