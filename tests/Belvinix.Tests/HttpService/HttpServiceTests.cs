/*
 * Drives Program.Handle directly with in-memory XML bodies and a fake ICardProcessor. The tests
 * check routing by path, the parsing of QRY and TransactionsEx attributes into request objects,
 * reply status and content type, and that rejected input never reaches the processor. xUnit builds
 * a new class instance per test, so each test starts with a fresh FakeProcessor whose Last is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using HttpService;
using HttpService.Contracts;
using Xunit;

namespace Belvinix.Tests.Http
{
    public class HttpServiceTests
    {
        /// <summary> Тестовый процессор: запоминает запрос, карту 8002 знает, остальные нет</summary>
        private class FakeProcessor : ICardProcessor
        {
            /// <summary>
            /// Last holds the most recent request passed in; null means the processor was never
            /// called.
            /// </summary>
            public Request Last;

            public CardInfo GetCardInfo(CardInfoRequest request)
            {
                Last = request;
                // Only card "8002" is known; any other card gets null, which the handler answers
                // with 404.
                return request.Card == "8002" ? new CardInfo { Account = 101, Card = request.Card, Holder = "Иванов" } : null;
            }

            public Bitmap GetCardBitmap(CardInfoRequest request)
            {
                Last = request;
                return new Bitmap(2, 2);
            }

            public CardInfo GetCardInfoByEmail(CardInfoByEmailRequest request)
            {
                Last = request;
                return new CardInfo { Account = 7, Email = request.Email };
            }

            public TransactionResult Transaction(TransactionRequest request)
            {
                Last = request;
                return new TransactionResult { IsOk = true };
            }
        }

        private readonly FakeProcessor _processor = new FakeProcessor();

        private Reply Post(string path, string xml)
        {
            // The XML is sent as a UTF-8 stream, the same way a request body would arrive.
            return Program.Handle(_processor, path, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>
        /// Checks for status 200 and the XML content type before deserializing the body with
        /// XmlSerializer.
        /// </summary>
        private static T Read<T>(Reply reply)
        {
            Assert.Equal(200, reply.Status);
            Assert.Equal("text/xml; charset=utf-8", reply.ContentType);
            return (T)new XmlSerializer(typeof(T)).Deserialize(new MemoryStream(reply.Body));
        }

        /// <summary>
        /// Builds one TransactionsEx element; summa and date default to valid values and are
        /// overridden to produce bad input.
        /// </summary>
        private static string Transaction(int check, string summa = "-1500", string date = "2015-03-01T14:05:00")
        {
            return "<TransactionsEx Card=\"8002\" PersonID=\"5\" Account=\"101\" Kind=\"1\" Summa=\"" + summa + "\" Restaurant=\"9999\"" +
                   " RKDate=\"" + date + "\" RKUnit=\"2\" RKCheck=\"" + check + "\" VatSumA=\"10\" VatPrcA=\"1800\" VatSumB=\"0\" VatPrcB=\"0\"" +
                   " VatSumC=\"0\" VatPrcC=\"0\" VatSumE=\"0\" VatPrcE=\"0\" VatSumF=\"0\" VatPrcF=\"0\" VatSumG=\"0\" VatPrcG=\"0\"" +
                   " VatSumH=\"3\" VatPrcH=\"1000\" />";
        }

        [Fact]
        public void GetCardInfoExAnswersCardInfoOfQry()
        {
            var info = Read<CardInfo>(Post("/farcards/getcardinfoex",
                "<ROOT><QRY Card=\"8002\" Restaurant=\"9999\" UnitNo=\"2\"><INPBUF></INPBUF></QRY></ROOT>"));

            Assert.Equal(101, info.Account);
            Assert.Equal("Иванов", info.Holder);
            var request = (CardInfoRequest)_processor.Last;
            // The QRY attributes Card, Restaurant and UnitNo map to the request's Card, Restoran
            // and Unit.
            Assert.Equal(Tuple.Create("8002", "9999", "2"), Tuple.Create(request.Card, request.Restoran, request.Unit));
        }

        [Fact]
        public void GetCardImageExAnswersJpeg()
        {
            var reply = Post("/GetCardImageEx", "<ROOT><QRY Card=\"8002\" Restaurant=\"9999\" UnitNo=\"2\" /></ROOT>");

            Assert.Equal(200, reply.Status);
            Assert.Equal("image/jpeg", reply.ContentType);
            // The body begins with the JPEG start marker FF D8, so the processor's bitmap is sent
            // encoded as JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { reply.Body[0], reply.Body[1] });
            Assert.Equal("8002", ((CardInfoRequest)_processor.Last).Card);
        }

        [Fact]
        public void FindEmailAnswersCardInfoOfEmail()
        {
            var info = Read<CardInfo>(Post("/FindEmail", "<ROOT><QRY Email=\"ivanov@mail.ru\" /></ROOT>"));

            Assert.Equal(7, info.Account);
            Assert.Equal("ivanov@mail.ru", ((CardInfoByEmailRequest)_processor.Last).Email);
        }

        [Fact]
        public void TransactionsExPassesEveryTransaction()
        {
            var result = Read<TransactionResult>(Post("/TransactionsEx", "<ROOT>" + Transaction(42) + Transaction(43, "700") + "</ROOT>"));

            Assert.True(result.IsOk);
            var transactions = ((TransactionRequest)_processor.Last).Transactions;
            Assert.Equal(2, transactions.Count);
            var t = transactions[0];
            // Attributes are parsed into typed fields: Summa "-1500" becomes the int -1500, and
            // RKDate becomes a DateTime.
            Assert.Equal(new object[] { "8002", 5, 101, 1, -1500, 9999, new DateTime(2015, 3, 1, 14, 5, 0), 2, 42, 10, 1800, 3, 1000 },
                new object[] { t.Card, t.PersonId, t.Account, t.Kind, t.Summa, t.Restaurant, t.Date, t.Unit, t.Check, t.VatSumA, t.VatPrcA, t.VatSumH, t.VatPrcH });
            Assert.Equal(Tuple.Create(43, 700), Tuple.Create(transactions[1].Check, transactions[1].Summa));
        }

        [Fact]
        public void DocumentWithoutQryAsksForEmptyCardAndNotFoundAnswers404()
        {
            // With no QRY element the processor still gets a request, with an empty Card; the fake
            // returns null and the reply is 404.
            var reply = Post("/GetCardInfoEx", "<ROOT><INPBUF /></ROOT>");

            Assert.Equal(404, reply.Status);
            Assert.Equal("", ((CardInfoRequest)_processor.Last).Card);
        }

        public static IEnumerable<object[]> Rejected()
        {
            // Rejections: a missing UnitNo is named in the reply; a date with a space instead of T
            // fails; a decimal comma fails even when the transaction before it is valid; an empty
            // body fails.
            yield return new object[] { "/GetCardInfoEx", "<ROOT><QRY Card=\"8002\" Restaurant=\"9999\" /></ROOT>", "Не найден атрибут UnitNo для ноды QRY" };
            yield return new object[] { "/TransactionsEx", "<ROOT>" + Transaction(42, date: "2015-03-01 14:05:00") + "</ROOT>", "" };
            yield return new object[] { "/TransactionsEx", "<ROOT>" + Transaction(42) + Transaction(43, "12,50") + "</ROOT>", "" };
            yield return new object[] { "/FindEmail", "", "" };
        }

        [Theory]
        [MemberData(nameof(Rejected))]
        public void RejectedRequestAnswers400WithoutCallingProcessor(string path, string xml, string message)
        {
            var reply = Post(path, xml);

            Assert.Equal(400, reply.Status);
            Assert.NotEmpty(reply.Body);
            Assert.Contains(message, Encoding.UTF8.GetString(reply.Body));
            // Last stays null, so even a partly valid document is rejected before any request is
            // handed to the processor.
            Assert.Null(_processor.Last);
        }

        [Fact]
        public void UnknownPathAnswers404()
        {
            // An unknown path answers 404 and never calls the processor.
            Assert.Equal(404, Post("/LicenseInfo", "<ROOT />").Status);
            Assert.Null(_processor.Last);
        }
    }
}
