/*
 * Keeps licenses in two dictionaries, one keyed by license Guid and one by product code, and
 * answers lookups from them, returning null on a miss.
 */
using System;
using System.Collections.Generic;

namespace ALVITIA.License.Core.Server.Storage
{
    public class MemoryStorage : StorageBase
    {
        private readonly Dictionary<Guid, SoftwareLicense> _guidIndex = new Dictionary<Guid, SoftwareLicense>();
        /// <summary>
        /// Product codes match case-insensitively, so 'ABC' and 'abc' find the same license.
        /// </summary>
        private readonly Dictionary<string, SoftwareLicense> _productIndex = new Dictionary<string, SoftwareLicense>(StringComparer.OrdinalIgnoreCase);

        public override void Save(SoftwareLicense license)
        {
            // Saving overwrites both indexes, so a later license with the same Guid or product
            // code replaces the earlier one.
            _guidIndex[license.Guid] = license;
            _productIndex[license.Product.Code] = license;
        }

        public override SoftwareLicense Get(Guid guid)
        {
            SoftwareLicense result;
            if (_guidIndex.TryGetValue(guid, out result)) return result;
            return null;
        }

        public override IEnumerable<SoftwareLicense> All()
        {
            return _guidIndex.Values;
        }

        public override SoftwareLicense Get(string product)
        {
            SoftwareLicense result;
            if (_productIndex.TryGetValue(product, out result)) return result;
            return null;
        }
    }
}
