/*
 * Creates ready-made cards in bulk and exports them. Generate makes count cards with generated
 * codes, gives each to a newly inserted client, and sells that client an abonement or a count
 * ticket. It collects each card's code, name, number and prices in a TicketInfo. TicketData wraps
 * that list and writes it as plain XML, as XSLT-transformed XML, or as CSV through a second
 * template, with Serialize feeding both transforms. Serialize and Deserialize catch every
 * exception and return an empty string or the default value instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Belvinix.Common;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Controllers.Helpers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using ALVITIA.Common;

namespace Belvinix.Core.Controllers
{
    public static class TicketsExportController
    {
        /// <summary>
        /// Генерация произвольного кол-ва карт любого номенклатурного типа, для любой точки продажи.
        /// </summary>
        /// <param name="price"> ЦЕНА В СИСТЕМЕ НЕОБХОДИМО КОНВЕРТИРОВАТЬ САМОСТОЯТЕЛЬНО</param>
        /// <param name="displayPrice"> цена для отображения услуги на карте (Null для тарифного)</param>
        public static List<TicketInfo> Generate(ServicePoint servicePoint, CardMediaType mediaType, Category category, int count, decimal? price, decimal? displayPrice, DateTime? useDateTime, CardGenerrateAlgorithm? algorithm = null, int? length = null, string codePrefix = null, int? start = null)
        {
            List<TicketInfo> result = new List<TicketInfo>();
            // One controller serves all sales; its LastSellPrice is read right after each sale, so
            // it holds that card's price.
            SellActionsControllerBase controller = new SellActionsControllerBase();
            // Read once, so every card in the batch is sold with the same operation time.
            DateTime operationTime = DateTimeExtensions.Now;
            using (DbManager db = new DbManager())
            {
                CardAccessor ca = DataAccessor<Card, CardAccessor>.CreateInstance(db);
                SuperAccountAccessor saa = DataAccessor<SuperAccount, SuperAccountAccessor>.CreateInstance(db);

                AbonementType ab = category as AbonementType;
                CountTicketType ct = category as CountTicketType;
                // Only abonement and count ticket categories can be generated; any other category
                // throws before a card is created.
                if (ct == null && ab == null)
                    throw new ControllerException(string.Format("Невозможно оформить {0}", category.GetAuditName()));

                // The sale action is chosen once and reused for every card.
                Action<Card> aAction = null;
                if (ab != null)
                    aAction = (card) =>
                    controller.SellAbonement(ab, null, ab.DefaultAmountInMinutes, servicePoint, GenClient(card, controller, saa, servicePoint), operationTime, false, useDateTime, price);
                if (ct != null)
                    aAction = (card) =>
                    controller.SellTicket(ct, null, servicePoint, GenClient(card, controller, saa, servicePoint), operationTime, useDateTime, price);

                // A count of zero or less returns an empty list.
                for (int i = 0; i < count; i++)
                {
                    // Each explicit argument overrides the matching media type default; for
                    // example, passing only length keeps the media type's algorithm and prefix.
                    string code = Data.Access.CardGenerator.GenerateCode(algorithm??mediaType.CardGenerrateAlgorithm,
                        codePrefix ?? mediaType.CodePrefix, length ?? mediaType.CodeLength, mediaType.Name);
                    Card card = Card.CreateInstance(code);
                    card.MediaType = mediaType;
                    // The card first belongs to the service point's account and is inserted before
                    // the sale, because GenClient hands this stored card to the new client.
                    card.Owner = servicePoint.SuperAccount;
                    ca.Insert(card);

                    // Cards are inserted and sold one at a time, and no transaction is opened
                    // here, so an exception stops the loop and leaves the earlier cards in place.
                    aAction(card);

                    // Price shows displayPrice when it is given and the system price otherwise;
                    // for example, displayPrice 15 with a sale at 1000 gives Price 15 and
                    // InSystemPrice 1000.
                    result.Add(new TicketInfo { Code = card.Code, Name = category.Name, NN = category.NN, Price = displayPrice ?? controller.LastSellPrice, InSystemPrice = controller.LastSellPrice });
                }
            }
            return result;
        }

        /// <summary>
        /// Each card gets its own new client of type None, inserted first so that it exists when
        /// the card is given to it.
        /// </summary>
        private static SuperAccount GenClient(Card card, SellActionsControllerBase controller, SuperAccountAccessor saa, ServicePoint sp)
        {
            SuperAccount client = SuperAccount.CreateInstance();
            client.Type = SuperAccountType.None;
            saa.Insert(client);
            controller.GiveCard(card, sp, client);
            return client;
        }

        /// <summary>
        /// StringWriter reports UTF-16 by default; overriding Encoding makes XmlSerializer declare
        /// utf-8 in the XML header.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Any failure, including building the serializer, yields an empty string, which the Save
        /// methods then pass to the transform unchanged.
        /// </summary>
        public static string Serialize<T>(T data)
        {
            try
            {
                XmlSerializer XmlSerializer = new XmlSerializer(typeof(T));
                using (StringWriter wrt = new Utf8StringWriter())
                {
                    XmlSerializer.Serialize(wrt, data);
                    return wrt.ToString();
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// On any failure retData is default(T), which is null for classes, so callers must check
        /// it.
        /// </summary>
        public static void Deserialize<T>(string xml, out T retData)
        {
            try
            {
                XmlSerializer XmlSerializer = new XmlSerializer(typeof(T));
                StringReader rdr = new StringReader(xml);
                retData = (T)XmlSerializer.Deserialize(rdr);
                rdr.Close();
            }
            catch (Exception)
            {
                retData = default(T);
            }
        }
    }

    public class TicketData
    {
        public TicketData()
        {
            // The list starts empty rather than null, so tickets can be added to it at once.
            Tickets = new List<TicketInfo>();
        }

        public List<TicketInfo> Tickets
        {
            get;
            set;
        }

        /// <summary>
        /// Сохранение xml файла без XSLT-преобразования
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            ConfigManager.Save(fileName, this);
        }

        /// <summary>
        /// Serializes itself, applies the XSLT as a full document and overwrites the file; this
        /// StreamWriter writes UTF-8 without a byte order mark.
        /// </summary>
        public void Save(string fileName, string xsltTemplatePath)
        {
            string temp;
            XsltTransformHelper.Transform(TicketsExportController.Serialize(this), xsltTemplatePath, Encoding.UTF8, out temp, ConformanceLevel.Document);
            using (StreamWriter rd = new StreamWriter(fileName))
            {
                rd.Write(temp);
            }
        }

        public void SaveCSV(string fileName, string xsltCsvTemplatePath)
        {
            string temp;
            // Auto conformance is passed here, where the XML save passes Document.
            XsltTransformHelper.Transform(TicketsExportController.Serialize(this), xsltCsvTemplatePath, Encoding.UTF8, out temp, ConformanceLevel.Auto);
            // Passing Encoding.UTF8 explicitly writes a byte order mark at the start of the CSV.
            using (StreamWriter rd = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                rd.Write(temp);
            }
        }

        /// <summary>
        /// Returns whatever ConfigManager.Load sets as the out value.
        /// </summary>
        public static TicketData Load(string fileName)
        {
            TicketData td;
            ConfigManager.Load(fileName, out td);
            return td;
        }
    }

    /// <summary>
    /// Информация о выгружаемых картах
    /// </summary>
    public class TicketInfo
    {
        /// <summary>
        /// Код карты
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Цена карты, значение которой измеряется в той валюте, которая была введена при вызове метода генерации (позволяет конвертировать цену)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public decimal Price { get; set; }
        /// <summary>
        /// Наименование услуги
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Номенклатурный номер услуги
        /// </summary>
        public string NN { get; set; }
        /// <summary>
        /// Реальная цена услуги, введенной в систему при генерации
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public decimal InSystemPrice { get; set; }

        /// <summary>
        /// Цена (для внутреннего пользования)
        /// </summary>
        [XmlElement("Price")]
        public string PriceString
        {
            get
            {
                // XmlSerializer ignores Price and writes it through this element; "F" with the
                // invariant culture gives two decimals and a dot, so 1234.5 becomes "1234.50".
                return Price.ToString("F", System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                // Parsing also uses the invariant culture, so a file reads the same under any
                // locale; a malformed value throws FormatException.
                Price = Decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
