/*
 * Runs data-access code against the DbManager that a DataAccessor supplies. The Exec and ExecVoid
 * overloads get the manager from the accessor, pass it as the first argument to the delegate, and
 * dispose it in a finally block only when the accessor's DisposeDbManager flag is set. This keeps
 * cleanup correct even when the delegate throws. InternalTransaction wraps a block in a
 * transaction only if the given DbManager has none open yet, so nested calls, such as the cascade
 * in CategoryAccessorBase.Delete, join the caller's transaction rather than starting their own.
 */
using System;
using System.Diagnostics;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
    using BLToolkit.DataAccess;

    /// <summary>
    /// Overloads differ only in how many extra arguments they forward. Add another overload here
    /// when a delegate needs more parameters.
    /// </summary>
    public static class DataAccessorExtensions
    {
        #region Обёртка операций в da

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R, P1, P2, P3, P4, P5, P6>(this DataAccessor da, Func<DbManager, P1, P2, P3, P4, P5, P6, R> op,
            P1 obj, P2 p1, P3 p3, P4 p4, P5 p5, P6 p6)
        {
            // The manager is obtained once per call, so every statement the delegate runs uses the
            // same connection.
            var db = da.GetDbManager();

            try
            {
                // The arguments are forwarded in their declared order after db. Swapping them here
                // would silently pass values to the wrong delegate parameters when their types
                // coincide.
                return op(db, obj, p1, p3, p4, p5, p6);
            }
            finally
            {
                // When DisposeDbManager is false the accessor does not own the manager, so it is
                // left open for the caller to reuse or dispose.
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R, P1, P2, P3, P4, P5>(this DataAccessor da, Func<DbManager, P1, P2, P3, P4, P5, R> op,
            P1 obj, P2 p1, P3 p3, P4 p4, P5 p5)
        {
            var db = da.GetDbManager();

            try
            {
                return op(db, obj, p1, p3, p4, p5);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R, P1, P2, P3, P4>(this DataAccessor da, Func<DbManager, P1, P2, P3, P4, R> op,
            P1 obj, P2 p1, P3 p3, P4 p4)
        {
            var db = da.GetDbManager();

            try
            {
                return op(db, obj, p1, p3, p4);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R, P1, P2, P3>(this DataAccessor da, Func<DbManager, P1, P2, P3, R> op,
            P1 obj, P2 p1, P3 p3)
        {
            var db = da.GetDbManager();

            try
            {
                return op(db, obj, p1, p3);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R, P1, P2>(this DataAccessor da, Func<DbManager, P1, P2, R> op,
            P1 obj, P2 p1)
        {
            var db = da.GetDbManager();

            try
            {
                return op(db, obj, p1);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R, P>(this DataAccessor da, Func<DbManager, P, R> op,
            P obj)
        {
            var db = da.GetDbManager();

            try
            {
                return op(db, obj);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static R Exec<R>(this DataAccessor da, Func<DbManager, R> op)
        {
            var db = da.GetDbManager();

            try
            {
                return op(db);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// This is the no-result form of Exec. It follows the same acquire, run, conditionally
        /// dispose pattern.
        /// </summary>
        [DebuggerStepThrough]
        public static void ExecVoid(this DataAccessor da, Action<DbManager> op)
        {
            var db = da.GetDbManager();

            try
            {
                op(db);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        /// <summary>
        /// Выполняет код, подставляя на первый параметр текущий DbManager
        /// </summary>
        [DebuggerStepThrough]
        public static void ExecVoid<TP1>(this DataAccessor da, Action<DbManager, TP1> op,
            TP1 obj)
        {
            var db = da.GetDbManager();

            try
            {
                op(db, obj);
            }
            finally
            {
                if (da.DisposeDbManager) db.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// This adapts an Action to the generic overload, which keeps the begin, commit and
        /// rollback logic in one place.
        /// </summary>
        [DebuggerStepThrough]
        public static void InternalTransaction(this DataAccessor da, DbManager db, Action code)
        {
            da.InternalTransaction(db, () =>
            {
                code();
                // The null result is discarded; it only satisfies Func<R>.
                return (object) null;
            });
        }

        [DebuggerStepThrough]
        public static R InternalTransaction<R>(this DataAccessor da, DbManager db, Func<R> code)
        {
            // The outcome is fixed before any work runs. For example, if Delete is called while an
            // outer transaction is open, this is false, and this method neither commits nor rolls
            // back, leaving both to the outer owner.
            bool internalTran = db.Transaction == null;
            try
            {
                // A transaction is started only when this call owns it, because starting a second
                // one on a manager that already has a transaction would conflict with the outer
                // one.
                if (internalTran)
                    db.BeginTransaction();
                R result = code();
                // The commit happens only after code returns successfully. If code throws, control
                // skips to the catch block with nothing committed.
                if (internalTran)
                    db.CommitTransaction();
                return result;
            }
            catch
            {
                // Any exception rolls back an internal transaction before being rethrown.
                if (internalTran)
                    db.RollbackTransaction();
                // A bare throw rethrows the original exception with its stack trace after any
                // rollback. An outer InternalTransaction or the caller still sees the failure.
                throw;
            }
        }
    }
}
