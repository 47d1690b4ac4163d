/*
 * Describes one card in a credit export by its card, card name, category code and external id.
 */
using System.Xml.Serialization;

namespace Belvinix.Core.Jackpot.Model
{
    public class CreditEntry
    {
        public string Card { get; set; }
        public string CardName { get; set; }
        public string CategoryCode { get; set; }
        public string ExternalId { get; set; }
    }
}
