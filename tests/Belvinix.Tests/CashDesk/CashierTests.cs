using Xunit;

namespace Belvinix.Tests.CashDesk
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Belvinix.Common;
    using Belvinix.Common.Misc;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.CountGoods;
    using Belvinix.Core.Data.Model.Kursovki;
    using Belvinix.Core.Data.Model.Pos;
    using Belvinix.Core.SkiKassir;
    using Belvinix.Tests.DataAccess;

    [Collection("CashDesk")]
    public class CashierTests
    {
        /// <summary>
        /// A client's day at the desk: a card against a pledge with a cash deposit, a season pass paid from the deposit,
        /// then the card back and the account closed (pledge and the rest of the deposit paid out).
        /// </summary>
        [Fact]
        public void CardWithDeposit_AbonementFromDeposit_ReturnClosesTheAccount()
        {
            var desk = new Desk();
            var cashier = desk.Cashier();
            var card = desk.NewCard();
            cashier.Insert_Card(card, "Иванов", true);
            cashier.AddTovar(cashier.AccountStockMoney, card, 1000);
            cashier.Sell(null, null, Desk.Pledge + 1000, 0);
            card = Desk.Load(card);
            Assert.Equal(1000, card.Owner.Money.Amount);

            cashier = desk.Cashier();
            cashier.AddTovar(120, desk.Abonements, card);
            cashier.Sell(card.Owner, null, 0, 0);
            card = Desk.Load(card);
            Assert.Equal(1000 - Desk.AbonementPrice, card.Owner.Money.Amount);
            Assert.NotNull(card.Owner.FindFirst<Abonement>());

            cashier = desk.Cashier();
            Assert.Equal(1000 - Desk.AbonementPrice + Desk.Pledge, Cashier.Vsego(card));
            cashier.AddTovar(cashier.AccountStockMoney, card, 0, GoodsEntryEx.TypeGood.Close);
            cashier.Return();
            card = Desk.Load(card);
            Assert.False(card.Owner.IsOperatable);
        }

        /// <summary>
        /// A bill charged to a card on credit, as the card interface (AXFarCards.Sell) posts it: a line of the desk's counted
        /// good at the fixed amount, bonuses counted and not paid, then Debt for the card's owner.
        /// </summary>
        [Fact]
        public void DebtAsTheCardInterfaceSells()
        {
            var desk = new Desk();
            var cashDesk = desk.WithGood();
            var client = desk.ClientCard(100).Owner;
            var cashier = GoodLine(cashDesk, client.FindFirst<Card>(), 250);
            cashier.CountBonus(client);
            cashier.ClearBonusToPay();
            var ts = cashier.Debt(client, null);
            cashier.ClearCheck();

            Assert.NotEmpty(ts.MasterTransactions);
            Assert.Equal(-150, Cashier.Vsego(Desk.Load(client.FindFirst<Card>())));
        }

        /// <summary>A receipt of the desk's counted good at a fixed amount, on the card.</summary>
        static Cashier GoodLine(Belvinix.Core.Data.Model.ServicePoints.CashDesk cashDesk, Card card, decimal amount)
        {
            var cashier = new Cashier(cashDesk, cashDesk, null, 1, null);
            var good = cashDesk.AccountStocks.OfType<CountGood>().First(a => a.IsActive);
            var dt = DateTime.Now;
            var pc = PriceManager.Instance.InitPriceContext(good.StockCategory, null, null, decimal.One, dt, dt, dt, card.Owner);
            pc.FixedAmount = amount;
            cashier.AddCheckEntry(good, card, pc, GoodsEntryEx.TypeGood.Sale);
            return cashier;
        }

        /// <summary>
        /// A sale or a payout that the deposit (50) does not cover, with the policy each caller passes: the counted good
        /// (fail) and the payout (ReturnMoney, block) are refused and move nothing; the season pass (partial write-off)
        /// takes what the deposit holds.
        /// </summary>
        [Theory]
        [InlineData("good", true, 50)]
        [InlineData("payout", true, 50)]
        [InlineData("pass", false, 0)]
        public void ShortDepositIsChargedAsThePolicySays(string what, bool refused, int left)
        {
            var desk = new Desk();
            var cashDesk = desk.WithGood();
            var card = desk.ClientCard(50);

            var error = Record.Exception(() =>
            {
                if (what == "good")
                    GoodLine(cashDesk, card, 240).Sell(card.Owner, null, 0, 0);
                if (what == "payout")
                    new SellActionsControllerBase().ReturnMoney(500, cashDesk, card.Owner);
                if (what == "pass")
                {
                    var cashier = desk.Cashier();
                    cashier.AddTovar(120, desk.Abonements, card);
                    cashier.Sell(card.Owner, null, 0, 0);
                }
            });

            Assert.Equal(refused, error != null);
            Assert.Equal(left, Cashier.Vsego(Desk.Load(card)));
            Assert.Equal(what == "pass", Desk.Load(card).Owner.FindFirst<Abonement>() != null);
        }

        /// <summary>
        /// The kursovka of a season pass sold from the deposit, built on the receipt's stack before it is posted: one detail for
        /// the pass at its price, sold at this desk.
        /// </summary>
        [Fact]
        public void KursovkaRecordsTheSoldPassAndItsPrice()
        {
            var desk = new Desk();
            var card = desk.ClientCard(1000);
            var cashier = desk.Cashier();
            cashier.AddTovar(120, desk.Abonements, card);
            var ts = cashier.SellPrepare(card.Owner, null, 0, 0);

            var kursovka = KursovkaController.AddKursovka(ts, desk.CashDesk, card);

            var detail = kursovka.Details.Cast<KursovkaDetail>().Single();
            Assert.Equal(Desk.AbonementPrice, detail.Cost);
            Assert.Equal(desk.CashDesk.Id, detail.SellServicePointId);
        }

        /// <summary>
        /// What a client may return after a season pass bought for cash, as the desk lists it: the pass, at the money paid for
        /// it (the money entry of the sale's transaction), checked as the one price.
        /// </summary>
        [Fact]
        public void ReturnListAfterASale()
        {
            var desk = new Desk();
            var card = desk.ClientCard(0);
            var cashier = desk.Cashier();
            cashier.AddTovar(120, desk.Abonements, card);
            cashier.Sell(card.Owner, null, Desk.AbonementPrice, 0);

            var info = ReturnHelper.GetReturnInfo(Desk.Load(card).Owner).Single();

            Assert.IsAssignableFrom<Abonement>(info.Stock);
            Assert.Equal(Desk.AbonementPrice, info.Amount);
            Assert.True(info.Checked);
        }

        /// <summary>
        /// One client pays onto another's deposit from his own (a receipt with an extra payer): the posting engine moves the
        /// money when it is there and refuses the whole receipt when the payer's deposit is short.
        /// </summary>
        [Theory]
        [InlineData(150, null)]
        [InlineData(250, typeof(NotEnoughMoneyException))]
        public void PayFromAnotherClientsDeposit(int amount, System.Type refusal)
        {
            var desk = new Desk();
            var payer = desk.ClientCard(200).Owner;
            var card = desk.ClientCard(0);

            var error = Record.Exception(() => desk.Cashier().Sell(card.Owner, new List<SuperAccountSumm> { new SuperAccountSumm { SA = payer, Summa = amount } }, 0, 0));

            Assert.Equal(refusal, error == null ? null : error.GetType());
            var moved = refusal == null ? amount : 0;
            Assert.Equal(moved, Cashier.Vsego(Desk.Load(card)));
            Assert.Equal(200 - moved, Cashier.Vsego(Desk.Load(payer.FindFirst<Card>())));
        }

        /// <summary>
        /// Lines the desk refuses: closing an account while the client is in a paid zone, selling onto a discount card,
        /// closing the same account twice in one receipt.
        /// </summary>
        [Theory]
        [InlineData("zone", "Cashier_NoClose1")]
        [InlineData("discount", "Cashier_DiscountCard")]
        [InlineData("twice", "Cashier_DublClose")]
        public void RefusedLines(string what, string message)
        {
            var desk = new Desk();
            var card = desk.ClientCard(100);
            var cashier = desk.Cashier();
            var type = what == "discount" ? GoodsEntryEx.TypeGood.None : GoodsEntryEx.TypeGood.Close;
            if (what == "zone")
                AccessDb.Stock(StockName.PaidZoneVisit, card.Owner.Id, AccessDb.Category(StockName.PaidZone, "Бассейн"), null, 1);
            if (what == "discount")
            {
                card.Owner.DiscountCard = true;
                SuperAccountAccessor.CreateInstance().Update(card.Owner);
            }
            if (what == "twice")
                cashier.AddTovar(cashier.AccountStockMoney, card, 0, type);

            var error = Assert.Throws<CashierException>(() => cashier.AddTovar(cashier.AccountStockMoney, Desk.Load(card), 0, type));
            Assert.Equal(Belvinix.Core.Properties.Resources.ResourceManager.GetString(message), error.Message);
        }

        public class LicensedSale : System.MarshalByRefObject
        {
            /// <summary>A top-up at a desk whose program found a licence server: [the refusal, the deposit after it].</summary>
            public string[] Run()
            {
                var desk = new Desk();
                var card = desk.ClientCard(200);
                var cashier = desk.Cashier();
                cashier.AddTovar(cashier.AccountStockMoney, card, 500);
                var refusal = Record.Exception(() => cashier.Sell(null, null, 500, 0));
                return new[] { refusal == null ? null : refusal.GetType().Name + ": " + refusal.Message, Cashier.Vsego(Desk.Load(card)).ToString(System.Globalization.CultureInfo.InvariantCulture) };
            }
        }

        /// <summary>With a licence server in the settings the sale asks it first; the refusing server stops the sale unposted.</summary>
        [Fact]
        public void SaleRefusedByTheLicenceServer()
        {
            const string url = "net.tcp://localhost:18771/License";
            // the stand-in runs as its own program, as the licence server does
            var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mono",
                "\"" + System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "LicenseServer.exe") + "\" " + url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            });
            server.StandardOutput.ReadLine();
            Desk.SetLicenceServer(url);
            try
            {
                // SoftwareLicensing reads the server once per program: the sale runs in a new AppDomain, as a new program
                var domain = System.AppDomain.CreateDomain("licensed", null, new System.AppDomainSetup
                {
                    ApplicationBase = System.AppDomain.CurrentDomain.BaseDirectory,
                    ConfigurationFile = typeof(LicensedSale).Assembly.Location + ".config",
                });
                var result = ((LicensedSale)domain.CreateInstanceAndUnwrap(typeof(LicensedSale).Assembly.FullName, typeof(LicensedSale).FullName)).Run();

                Assert.StartsWith("SoftwareLicenseTerminateException", result[0]);
                Assert.Contains(LicenseServer.RefusingLicenseServer.RefusalMessage, result[0]);
                Assert.Equal("200.00", result[1]);
            }
            finally
            {
                Desk.SetLicenceServer(null);
                server.Kill();
                server.WaitForExit();
            }
        }
    }
}
