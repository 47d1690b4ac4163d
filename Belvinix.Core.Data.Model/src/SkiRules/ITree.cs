/*
 * A read-only contract for a tree node that exposes a parent and its children, both of type T.
 */
using System.Collections.Generic;

namespace Belvinix.Core.Data.Model.SkiRules
{
    public interface ITree<T>
    {
        #region properties

        T Parent { get; }

        IEnumerable<T> Children { get; }

        #endregion
    }
}
