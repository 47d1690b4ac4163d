/*
 * Concatenates the hash data of a sequence and wraps each element in braces; for example, two
 * features give "{guid$A=1;}{guid$B=x;}", and an empty sequence appends nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ALVITIA.License.Core
{
    public static class ProvideHashExtensions
    {
        #region Methods
        public static void AppendData<T>(this IEnumerable<T> providers, StringBuilder sb) where T : IProvideHash
        {
            foreach (var provider in providers)
            {
                sb.Append("{");
                provider.AppendData(sb);
                sb.Append("}");
            }
        }
        #endregion
    }
}
