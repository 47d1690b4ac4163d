/*
 * How strings are matched; Equals is 0, the enum's default value.
 */
using System.Linq.Expressions;

namespace Belvinix.Core.Data.Access
{
    public enum StringCompareOption
    {
        Equals = 0,
        StartsWith = 1,
        Contains = 2,
        EndsWith = 3
    }
}
