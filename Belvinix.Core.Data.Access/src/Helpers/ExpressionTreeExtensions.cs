/*
 * Combines two predicate expressions into a single lambda with one parameter, so the result stays
 * an expression tree that a LINQ query can translate.
 */
using System;
using System.Linq.Expressions;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Сборка условий запросов
    /// </summary>
    public static class ExpressionTreeExtensions
    {
        /// <summary>
        /// Условие "left И right" над одним параметром.
        /// </summary>
        public static Expression<Func<T, bool>> AndAlso<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var parameter = left.Parameters[0];
            // The right body refers to its own parameter. Rewriting it to the left parameter makes
            // both halves share one, as the new lambda requires.
            var body = new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, body), parameter);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression _from;
            private readonly ParameterExpression _to;

            public ParameterReplacer(ParameterExpression from, ParameterExpression to)
            {
                _from = from;
                _to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Only this exact parameter instance is swapped; any other parameter, such as one
                // belonging to a nested lambda, is left as it is.
                return node == _from ? _to : base.VisitParameter(node);
            }
        }
    }
}
