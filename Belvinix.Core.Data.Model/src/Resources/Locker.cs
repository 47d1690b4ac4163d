/*
 * Models a numbered locker stock whose resource is a LockerType. A locker can always be booked,
 * and its key counts as given whenever a key owner id is stored.
 */
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Interfaces;

namespace Belvinix.Core.Data.Model.Resources
{
    public abstract class Locker : ResourceStockBase
    {
        public abstract int Number { get; set; }
        public abstract int? KeyOwnerId { get; set; }
        public LockerType LockerType
        {
            // The cast throws if the underlying Resource is not a LockerType.
            get { return (LockerType)Resource; }
        }

        [MapIgnore]
        public override bool CanBook
        {
            get { return true; }
        }

        /// <summary>
        /// A null KeyOwnerId means no key is out.
        /// </summary>
        [MapIgnore]
        public bool IsKeyGiven { get { return KeyOwnerId.HasValue; } }
    }
}
