/*
 * Holds a client's payment lines for printing. Each PayDescription keeps a period, a category or
 * inventory name, a payment name and an amount. It derives a readable duration from the period and
 * a display name. XmlInclude lets XML serialization handle the nested type inside the Data list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Belvinix.Common.Misc;

namespace Belvinix.Core.SkiLease
{
    [Serializable]
    [XmlInclude(typeof(ClientPayData.PayDescription))]
    public class ClientPayData
    {
        public List<PayDescription> Data { get; set; }

        [Serializable]
        public class PayDescription
        {
            public DateTime From { get; set; }

            public DateTime To { get; set; }

            public string CategoryName { get; set; }

            public string InventoryName { get; set; }

            public string PayName { get; set; }

            public decimal Amount { get; set; }

            public string UsageDescription
            {
                get
                {
                    // The duration is To minus From, so it is negative when To is earlier than
                    // From.
                    return ReportsHelper.GetUserFriendlyDurationValue(To - From);
                }
            }

            public string DisplayName
            {
                get
                {
                    // The inventory name wins whenever it is non-empty; otherwise CategoryName is
                    // shown, even if that is null.
                    if (!String.IsNullOrEmpty(InventoryName))
                        return InventoryName;
                    return CategoryName;
                }
            }
        }
    }
}
