/*
 * Base for license stores: subclasses supply saving and the two lookups, and the shared
 * IncrementPacket builds on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALVITIA.License.Core.Server.Storage
{
    public abstract class StorageBase : ILicenseStorage
    {
        public abstract void Save(SoftwareLicense license);

        public abstract SoftwareLicense Get(Guid guid);

        public abstract IEnumerable<SoftwareLicense> All();
        
        public abstract SoftwareLicense Get(string product);

        public Packet IncrementPacket(Guid license, Guid packet)
        {
            var rs = Get(license);
            // First throws InvalidOperationException when the license has no packet with that
            // Guid.
            var p = rs.Packets.First(c => c.Guid == packet);
            // Int and Decimal counters grow by one (for example, 4 becomes 5); other value types
            // are left unchanged, but the license is still saved.
            if (p.ValueType == FeatureValueType.Int)
            {
                p.CurrentState.SetInt(p.CurrentState.GetInt() + 1);
            }
            else if (p.ValueType == FeatureValueType.Decimal)
            {
                p.CurrentState.SetDecimal(p.CurrentState.GetDecimal() + 1);
            }

            Save(rs);

            return p;
        }
    }
}
