/*
 * Gives subclasses of DataAccess protected helpers that forward an operation to
 * DataAccessorExtensions, with this accessor as the first argument. The operation takes a
 * DbManager plus up to six typed arguments. The Exec overloads differ only in arity, so a query
 * can be written as a method over DbManager and its parameters and handed over directly. The two
 * InternalTransaction helpers forward a DbManager supplied by the caller together with a code
 * block.
 */
using System;

using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
    /// <summary>
    /// Выполнение операций класса доступа на своём подключении (см. DataAccessorExtensions).
    /// </summary>
    public abstract partial class DataAccess<T, A> : ISimpleDataAccess
    {
        /// <summary>
        /// Widest overload: the operation receives the DbManager first, then p1 to p6 in the order
        /// they are passed here.
        /// </summary>
        protected R Exec<R, P1, P2, P3, P4, P5, P6>(Func<DbManager, P1, P2, P3, P4, P5, P6, R> op, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6)
        {
            return DataAccessorExtensions.Exec(this, op, p1, p2, p3, p4, p5, p6);
        }

        protected R Exec<R, P1, P2, P3, P4, P5>(Func<DbManager, P1, P2, P3, P4, P5, R> op, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5)
        {
            return DataAccessorExtensions.Exec(this, op, p1, p2, p3, p4, p5);
        }

        protected R Exec<R, P1, P2, P3, P4>(Func<DbManager, P1, P2, P3, P4, R> op, P1 p1, P2 p2, P3 p3, P4 p4)
        {
            return DataAccessorExtensions.Exec(this, op, p1, p2, p3, p4);
        }

        protected R Exec<R, P1, P2, P3>(Func<DbManager, P1, P2, P3, R> op, P1 p1, P2 p2, P3 p3)
        {
            return DataAccessorExtensions.Exec(this, op, p1, p2, p3);
        }

        protected R Exec<R, P1, P2>(Func<DbManager, P1, P2, R> op, P1 p1, P2 p2)
        {
            return DataAccessorExtensions.Exec(this, op, p1, p2);
        }

        protected R Exec<R, P>(Func<DbManager, P, R> op, P p)
        {
            return DataAccessorExtensions.Exec(this, op, p);
        }

        protected R Exec<R>(Func<DbManager, R> op)
        {
            return DataAccessorExtensions.Exec(this, op);
        }

        /// <summary>
        /// Uses the DbManager given by the caller. This form is for blocks with no result, and the
        /// Func overload below returns the block's value.
        /// </summary>
        protected void InternalTransaction(DbManager db, Action code)
        {
            DataAccessorExtensions.InternalTransaction(this, db, code);
        }

        protected R InternalTransaction<R>(DbManager db, Func<R> code)
        {
            return DataAccessorExtensions.InternalTransaction(this, db, code);
        }
    }
}
