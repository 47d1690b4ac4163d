/*
 * Extends the generic lookup view for stocks that enumerate their account tags, and formats those
 * tags as one readable line for display.
 */
using System.Collections.Generic;
using System.Text;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface содержащая теги
    /// </summary>
    public class TaggedListView<T> : LookupInterfaceView<T> where T : Stock, IEnumerable<IAccountTag>
    {
        public string TagNames
        {
            get
            {
                // Folders and missing objects produce an empty string.
                if (InnerObject == null || _lookupInterface.IsFolder)
                {
                    return "";
                }
                StringBuilder sb = new StringBuilder();
                foreach (var tag in InnerObject)
                {
                    // Each tag adds "Name: Amount, "; for example, tags A with 2 and B with 5
                    // produce "A: 2, B: 5, " before trimming.
                    sb.AppendFormat("{0}: {1}, ", tag.Tag.Name, tag.Amount);
                }
                // Removes the trailing ", "; an object with no tags stays empty.
                if (sb.Length > 2)
                {
                    sb.Remove(sb.Length - 2, 2);
                }
                return sb.ToString();
            }
        }
    }
}
