/*
 * One card payment in an export. ClientId is excluded from XML serialization and stays in memory
 * only.
 */
using System.Xml.Serialization;

namespace Belvinix.Core.Jackpot.Model
{
    public class PayEntry
    {
        public string Card { get; set; }

        public string ExternalId { get; set; }

        public decimal Amount { get; set; }

        [XmlIgnore]
        public int ClientId { get; set; }
    }
}
