/*
 * Generic contract for types that expose a settable list of T objects.
 */
using System.Collections.Generic;

namespace Belvinix.Common.PlaceSelection
{
    public interface IHasObjects<T>
    {
        List<T> Objects { get; set; }
    }
}
