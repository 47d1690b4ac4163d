/*
 * Plain data for a key locker: its sector, its number and whether it is currently in use.
 */
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Core.Data.Model.Facilities;

namespace Belvinix.Core.Data.Model
{
    public class KeyLockerInfo
    {
        public int Sector { get; set; }

        /// <summary>Занят ли в данное время</summary>
        public bool LockerInUse { get; set; }

        public int LockerNumber { get; set; }
    }
}
