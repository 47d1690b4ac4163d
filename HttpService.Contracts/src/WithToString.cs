/*
 * Recursive generic base: each derived T gets its own static delegate, built once per type, which
 * ToString then reuses.
 */
using System;
using System.Linq.Expressions;

namespace HttpService.Contracts
{
    public class WithToString<T> where T : WithToString<T>
    {
        private static readonly Func<T, string> _toString = LogHelper.GetToString<T>();

        public override string ToString()
        {
            return _toString((T) this);
        }
    }
}
