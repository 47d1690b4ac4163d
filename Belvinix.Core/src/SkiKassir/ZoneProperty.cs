/*
 * Holds per-zone values as public fields with no behaviour: account sum, zone price, Zalog, a VIP
 * flag and a PaidZoneDecideResult.
 */
using Belvinix.Core.Composite;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.SkiKassir
{
    public class ZoneProperty
    {
        /// <summary>
        /// На счету клиента
        /// </summary>
        public decimal SummAccount;

        public decimal ZonePrice;
     
        public decimal Zalog;

        public bool VIP;

        public PaidZoneDecideResult dresult;
    }
}
