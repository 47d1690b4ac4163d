/*
 * Drives the card plug-in through Program.Handle, the HTTP service's dispatch, the same way a POS
 * would. Each helper builds the XML body of a request, posts it to a path together with the
 * fixture's processor, and reads the reply's status and XML. CardInfo and Balance read a card
 * back, Tx and Transactions write postings, and the tests compare balances before and after. Each
 * test creates its own clients, so no test depends on another's rows. All of them still share the
 * one cash desk and config of CardPluginFixture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using HttpService;
using Xunit;

namespace Belvinix.Tests.CardPlugin
{
    /// <summary>
    /// The four requests of the POS card interface through the HTTP service's dispatch to the card plug-in, on a cash desk and
    /// clients prepared as the cash desk serves them.
    /// </summary>
    [Collection("CardPlugin")]
    public class CardPluginTests
    {
        readonly CardPluginFixture _db;

        public CardPluginTests(CardPluginFixture db)
        {
            _db = db;
        }

        /// <summary>
        /// Wraps the request body as a UTF-8 stream, which is the form Program.Handle reads, and
        /// passes the shared processor along.
        /// </summary>
        Reply Post(string path, string xml)
        {
            return Program.Handle(_db.Processor, path, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>
        /// Fails the test unless the reply status is 200, then parses the UTF-8 body. Callers index
        /// the root element by child name, for example info["Summa"].
        /// </summary>
        static XmlElement Xml(Reply reply)
        {
            Assert.Equal(200, reply.Status);
            var doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(reply.Body));
            return doc.DocumentElement;
        }

        /// <summary>
        /// Unit 2 is mapped to the fixture desk. Other values test the map's fallback and the case
        /// of a desk that does not exist.
        /// </summary>
        Reply CardInfo(string code, string unit = "2")
        {
            return Post("/GetCardInfoEx", "<ROOT><QRY Card=\"" + code + "\" Restaurant=\"9999\" UnitNo=\"" + unit + "\"/></ROOT>");
        }

        /// <summary>Deposit and bonus of the card in kopecks, as GetCardInfoEx reports them.</summary>
        string Balance(string code)
        {
            // For example, 1000 of money and 77.25 of bonus come back as Summa 100000 and Sum2
            // 7725, so the result is "100000/7725".
            var info = Xml(CardInfo(code));
            return info["Summa"].InnerText + "/" + info["Sum2"].InnerText;
        }

        /// <summary>
        /// Builds one TransactionsEx element. Summa is in kopecks, negative for a debit and
        /// positive for a credit. RKCheck is the check number; the tests pass the client id, so
        /// each client's check is different. The seven VAT pairs, letters A to H without D, are all
        /// zero, and Card is left empty because Account names the client.
        /// </summary>
        static string Tx(int account, int kind, int summa, int check, int unit = 2)
        {
            var vat = string.Concat("ABCEFGH".Select(c => " VatSum" + c + "=\"0\" VatPrc" + c + "=\"0\""));
            return "<TransactionsEx Card=\"\" PersonID=\"1\" Account=\"" + account + "\" Kind=\"" + kind + "\" Summa=\"" + summa +
                "\" Restaurant=\"9999\" RKDate=\"2030-03-01T14:05:00\" RKUnit=\"" + unit + "\" RKCheck=\"" + check + "\"" + vat + "/>";
        }

        /// <summary>
        /// All the elements go into one ROOT, so a single request can carry several postings, as a
        /// check paid partly with bonus does.
        /// </summary>
        XmlElement Transactions(params string[] transactions)
        {
            return Xml(Post("/TransactionsEx", "<ROOT>" + string.Concat(transactions) + "</ROOT>"));
        }

        [Fact]
        public void CardInfoByNumber()
        {
            string code;
            var client = _db.Client("Иванов", "ivanov@mail.ru", 1000, 77.25m, out code);

            var info = Xml(CardInfo(code));

            Assert.Equal(client.Id.ToString(), info["Account"].InnerText);
            Assert.Equal("100000", info["Summa"].InnerText);
            Assert.Equal("7725", info["Sum2"].InnerText);
            Assert.Equal("Иванов И. П.", info["Holder"].InnerText);
            Assert.Equal("false", info["Locked"].InnerText);
            // Putting a 0 in front gives a code that no card has, and the reply is a 404 status
            // rather than an error body.
            Assert.Equal(404, CardInfo("0" + code).Status);
        }

        [Fact]
        public void CardInfoByEmail_OneClientOnly()
        {
            string code;
            // A fresh code inside the address keeps it unique to this run, so rows left by earlier
            // runs cannot spoil the single-match check.
            var mail = "petrov" + AccessDbCode() + "@mail.ru";
            var client = _db.Client("Петров", mail, 200, 0, out code);
            var find = "<ROOT><QRY Email=\"" + mail + "\"/></ROOT>";

            var info = Xml(Post("/FindEmail", find));
            Assert.Equal(client.Id.ToString(), info["Account"].InnerText);
            Assert.Equal("20000", info["Summa"].InnerText);
            Assert.Equal("Петров И. П.", info["Holder"].InnerText);
            Assert.Equal(404, Post("/FindEmail", "<ROOT><QRY Email=\"x" + mail + "\"/></ROOT>").Status);
            // two clients with one address: none is picked
            _db.Client("Петрова", mail, 0, 0, out code);
            Assert.Equal(404, Post("/FindEmail", find).Status);
        }

        static string AccessDbCode()
        {
            return Belvinix.Tests.DataAccess.AccessDb.NewCode();
        }

        /// <summary>A photo as cameras and phones write it: JFIF with a density of 96 dpi, without a density (as libgdiplus
        /// itself writes), with EXIF data.</summary>
        [Theory]
        [InlineData(96, false)]
        [InlineData(0, false)]
        [InlineData(96, true)]
        public void CardImage_ThePhotoOfTheHolder(byte density, bool exif)
        {
            string code, other;
            var client = _db.Client("Сидоров", "sidorov@mail.ru", 0, 0, out code);
            _db.Client("Смирнов", "smirnov@mail.ru", 0, 0, out other);
            var jpeg = new MemoryStream();
            using (var bmp = new Bitmap(30, 40))
                bmp.Save(jpeg, ImageFormat.Jpeg);
            // A density above 0 overwrites five bytes from offset 13 with the given density
            // written twice. A density of 0 leaves the bytes exactly as the encoder wrote them.
            var bytes = jpeg.ToArray();
            if (density > 0)
                Array.Copy(new byte[] { 1, 0, density, 0, density }, 0, bytes, 13, 5);
            // EXIF (APP1) after the JFIF header: one tag of IFD0, Orientation = 1
            if (exif)
                bytes = bytes.Take(20).Concat(new byte[] { 0xFF, 0xE1, 0, 34, 0x45, 0x78, 0x69, 0x66, 0, 0, 0x49, 0x49, 42, 0, 8, 0, 0, 0,
                    1, 0, 0x12, 1, 3, 0, 1, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0 }).Concat(bytes.Skip(20)).ToArray();
            // The photo is named by client id, which is how GetCardImageEx finds it. The second
            // client has no file, so its request must answer 404. Whatever header the file has,
            // the reply must decode to the same 30 by 40 image.
            File.WriteAllBytes(Path.Combine(_db.PhotoPath, client.Id + ".jpg"), bytes);

            var reply = Post("/GetCardImageEx", "<ROOT><QRY Card=\"" + code + "\" Restaurant=\"9999\" UnitNo=\"2\"/></ROOT>");
            Assert.Equal(200, reply.Status);
            Assert.Equal("image/jpeg", reply.ContentType);
            using (var photo = Image.FromStream(new MemoryStream(reply.Body)))
                Assert.Equal(new Size(30, 40), photo.Size);
            Assert.Equal(404, Post("/GetCardImageEx", "<ROOT><QRY Card=\"" + other + "\" Restaurant=\"9999\" UnitNo=\"2\"/></ROOT>").Status);
        }

        [Fact]
        public void Sale_DebitsTheDepositOnce_RefundPutsItBack()
        {
            string code;
            var client = _db.Client("Кузнецов", "kuznetsov@mail.ru", 1000, 0, out code);

            // A debit of 300 from a deposit of 1000: 100000 - 30000 = 70000 kopecks.
            var result = Transactions(Tx(client.Id, CardPluginFixture.DepositKind, -30000, client.Id));
            Assert.Equal("true", result["IsOk"].InnerText);
            Assert.Equal("70000/0", Balance(code));
            // the POS sends the same check again: with TransactionControl it is posted once
            Assert.Equal("true", Transactions(Tx(client.Id, CardPluginFixture.DepositKind, -30000, client.Id))["IsOk"].InnerText);
            // The balance is still 70000: the repeated check was answered true but was not posted
            // a second time.
            Assert.Equal("70000/0", Balance(code));

            // A positive Summa on the same check puts money back: 70000 + 10000 = 80000.
            Assert.Equal("true", Transactions(Tx(client.Id, CardPluginFixture.DepositKind, 10000, client.Id))["IsOk"].InnerText);
            Assert.Equal("80000/0", Balance(code));
        }

        [Fact]
        public void Sale_PaidPartlyWithBonus()
        {
            string code;
            var client = _db.Client("Попов", "popov@mail.ru", 500, 40, out code);

            // Money of 500 and bonus of 40 are 50000 and 4000 kopecks. Debits of 20000 and 3000 in
            // one check leave 30000/1000.
            var result = Transactions(Tx(client.Id, CardPluginFixture.DepositKind, -20000, client.Id), Tx(client.Id, CardPluginFixture.BonusKind, -3000, client.Id));

            Assert.Equal("true", result["IsOk"].InnerText);
            Assert.Equal("30000/1000", Balance(code));
        }

        /// <summary>
        /// With a dashboard of the card interface in the global configuration the plug-in opens its control service (a WCF
        /// host, which under Mono leaves an ambient transaction on the thread) and still posts the sale.
        /// </summary>
        [Fact]
        public void Sale_WithADashboardConfigured()
        {
            var global = Belvinix.Common.Misc.GlobalConfiguration.Global;
            // The global configuration is changed for this test only. The previous security mode
            // is saved here and restored in finally, and the dashboard item is removed there too.
            var security = global.WCFSecurityMode;
            var item = BLToolkit.EditableObjects.EditableObject<Belvinix.Common.Misc.ControlCommunication.DashConfigItem>.CreateInstance();
            item.Module = Belvinix.Common.Misc.ControlCommunication.SkiModule.DASH_EXTPOS;
            item.Host = Environment.MachineName;
            // A free port for the dashboard item, found by binding port 0 and releasing it.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            item.Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            global.WCFSecurityMode = System.ServiceModel.SecurityMode.None;
            global.DashboardConfig.Add(item);
            try
            {
                // A new processor instead of the fixture's, so it is built while the dashboard
                // item is in the global configuration.
                var processor = new Belvinix.CashDesk.External.SkiBelvinix2CardProcessor();
                string code;
                var client = _db.Client("Лебедев", "lebedev@mail.ru", 500, 0, out code);

                var result = Xml(Program.Handle(processor, "/TransactionsEx", new MemoryStream(Encoding.UTF8.GetBytes("<ROOT>" + Tx(client.Id, CardPluginFixture.DepositKind, -10000, client.Id) + "</ROOT>"))));

                Assert.Equal("true", result["IsOk"].InnerText);
                // 500 is 50000 kopecks; after the 10000 debit, 40000 remains.
                Assert.Equal("40000/0", Balance(code));
            }
            finally
            {
                global.DashboardConfig.Remove(item);
                global.WCFSecurityMode = security;
            }
        }

        [Fact]
        public void Transactions_OfTwoChecksAreRefused()
        {
            string code;
            var client = _db.Client("Васильев", "vasiliev@mail.ru", 500, 0, out code);

            // The two postings carry different RKCheck values, the client id and the client id +
            // 1, so the request spans two checks.
            var result = Transactions(Tx(client.Id, CardPluginFixture.DepositKind, -1000, client.Id), Tx(client.Id, CardPluginFixture.DepositKind, -1000, client.Id + 1));

            Assert.Equal("false", result["IsOk"].InnerText);
            Assert.Contains("Несколько чеков", result["ErrorText"].InnerText);
            // The balance stays at 50000 because the refused request posts neither transaction.
            Assert.Equal("50000/0", Balance(code));
        }

        /// <summary>A POS unit missing from the map is served by the default cash desk; a unit mapped to a desk that does not exist finds no card.</summary>
        [Theory]
        [InlineData("77", 200)]
        [InlineData("3", 404)]
        public void CardInfo_OfAnUnknownUnit(string unit, int status)
        {
            string code;
            _db.Client("Морозов", "morozov@mail.ru", 100, 0, out code);

            // Only the status is checked here. The money on the card just gives it something to
            // report.
            Assert.Equal(status, CardInfo(code, unit).Status);
        }
    }
}
