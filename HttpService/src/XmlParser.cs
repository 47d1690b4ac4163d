/*
 * Reads request values out of an XML document through extension methods. The single-value getters
 * all go through GetFromQRY, which reads one attribute of the first QRY element. GetTransactions
 * turns each TransactionsEx element into a TransactionInfo. Both paths read required attributes
 * through Attribute, so a missing attribute throws rather than yielding null. The class holds no
 * state, so the calls can come in any order.
 */
namespace HttpService
{
    using System.Collections.Generic;
    using System.Xml;

    using HttpService.Contracts;

    public static class XmlParser
    {
        public static string GetCard(this XmlDocument document)
        {
            return document.GetFromQRY("Card");
        }

        /// <summary>
        /// Returns an empty string when the document has no QRY element at all, but throws when a
        /// QRY element exists without the attribute; an attribute present with an empty value also
        /// comes back empty.
        /// </summary>
        public static string GetFromQRY(this XmlDocument document,
                                        string attribute)
        {
            return GetAttributeFromNode(document, "//QRY", attribute);
        }

        private static string GetAttributeFromNode(XmlDocument document, 
                                          string xnode, 
                                          string attribute)
        {
            // The // XPath searches all descendants of the root, so a QRY at any depth matches,
            // and only the first in document order is used.
            var node = document.DocumentElement.SelectSingleNode(xnode);
            return node == null ? string.Empty : node.Attribute(attribute);
        }

        public static string GetRestoran(this XmlDocument document)
        {
            return document.GetFromQRY("Restaurant");
        }

        public static string GetPos(this XmlDocument document)
        {
            return document.GetFromQRY("UnitNo");
        }

        public static string GetEmail(this XmlDocument document)
        {
            return document.GetFromQRY("Email");
        }

        public static List<TransactionInfo> GetTransactions(this XmlDocument document)
        {
            var transactions = new List<TransactionInfo>();
            // Elements are taken in document order at any depth; with none, the loop is skipped
            // and an empty list is returned.
            foreach (XmlNode node in document.SelectNodes("//TransactionsEx"))
            {
                var transaction = new TransactionInfo();
                transaction.Card = node.Attribute("Card");
                // int.Parse throws FormatException for an empty or non-integer value, so an
                // attribute written as PersonID="" passes Attribute but fails here.
                transaction.PersonId = int.Parse(node.Attribute("PersonID"));
                transaction.Account = int.Parse(node.Attribute("Account"));
                transaction.Kind = int.Parse(node.Attribute("Kind"));
                transaction.Summa = int.Parse(node.Attribute("Summa"));
                transaction.Restaurant = int.Parse(node.Attribute("Restaurant"));
                // Only this exact pattern is accepted, so a value with fractional seconds or a
                // time-zone suffix throws FormatException instead of being parsed.
                transaction.Date = XmlConvert.ToDateTime(node.Attribute("RKDate"), "yyyy-MM-ddTHH:mm:ss");
                transaction.Unit = int.Parse(node.Attribute("RKUnit"));
                transaction.Check = int.Parse(node.Attribute("RKCheck"));
                transaction.VatSumA = int.Parse(node.Attribute("VatSumA"));
                transaction.VatPrcA = int.Parse(node.Attribute("VatPrcA"));
                transaction.VatSumB = int.Parse(node.Attribute("VatSumB"));
                transaction.VatPrcB = int.Parse(node.Attribute("VatPrcB"));
                transaction.VatSumC = int.Parse(node.Attribute("VatSumC"));
                transaction.VatPrcC = int.Parse(node.Attribute("VatPrcC"));
                // The D pair is optional: a request without it gives 0.
                transaction.VatSumD = int.Parse(node.Attributes["VatSumD"]?.Value ?? "0");
                transaction.VatPrcD = int.Parse(node.Attributes["VatPrcD"]?.Value ?? "0");
                // Unlike the D pair, the E through H pairs go through Attribute and stay required,
                // so a missing one throws.
                transaction.VatSumE = int.Parse(node.Attribute("VatSumE"));
                transaction.VatPrcE = int.Parse(node.Attribute("VatPrcE"));
                transaction.VatSumF = int.Parse(node.Attribute("VatSumF"));
                transaction.VatPrcF = int.Parse(node.Attribute("VatPrcF"));
                transaction.VatSumG = int.Parse(node.Attribute("VatSumG"));
                transaction.VatPrcG = int.Parse(node.Attribute("VatPrcG"));
                transaction.VatSumH = int.Parse(node.Attribute("VatSumH"));
                transaction.VatPrcH = int.Parse(node.Attribute("VatPrcH"));
                transactions.Add(transaction);
            }
            return transactions;
        }

        /// <summary>
        /// Every attribute read through here is required; a missing one throws
        /// InvalidOperationException naming the attribute and the element, while an empty value is
        /// returned as it is.
        /// </summary>
        private static string Attribute(this XmlNode node, string name)
        {
            // The indexer yields null for a missing attribute, which is what the check below
            // relies on.
            var attribute = node.Attributes[name];
            if (attribute == null)
                throw new System.InvalidOperationException(string.Format("Не найден атрибут {0} для ноды {1}", name, node.Name));
            return attribute.Value;
        }

    }
}
