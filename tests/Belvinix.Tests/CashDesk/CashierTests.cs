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
    using Belvinix.Core.Data.Model.Facilities;
    using Belvinix.Core.Composite.Stirrup.AllInOne;
    using Belvinix.Core.Data.Model.Kursovki;
    using Belvinix.Core.Data.Model.Pos;
    using Belvinix.Core.Data.Model.StrictTickets;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Discounts;
    using Belvinix.Core.Data.Model.SkiRules;
    using Belvinix.Core.Data.Model.Insurance;
    using Belvinix.Core.Data.Model.PaidZones;
    using Belvinix.Core.Data.Model.Resources;
    using Belvinix.Core.Jackpot;
    using Belvinix.Core.SkiKassir;
    using BLToolkit.Reflection;
    using Belvinix.Tests.Core;
    using Belvinix.Tests.DataAccess;
    using BLToolkit.EditableObjects;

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
        /// Two rule discounts on the desk, each with its rule stored on its own: one season pass on the receipt takes the
        /// discount of the rule of one pass (10%), a second pass that of the rule matching both (20%), and the sale is paid so.
        /// </summary>
        [Fact]
        public void DiscountOfTheRuleMatchingMostLinesApplies()
        {
            var desk = new Desk();
            var pass = desk.Abonements.AbonementType;
            var one = RuleDiscount(new RuleSkiCategoryId(pass.Id), 10, pass);
            var two = RuleDiscount(new RuleAll(new RuleSkiCategoryId(pass.Id), new RuleSkiCategoryId(pass.Id)), 20, pass);
            var cashDesk = desk.With(AccountStock.CreateInstances(one).Concat(AccountStock.CreateInstances(two)).ToArray());
            var card = desk.ClientCard(1000);
            var cashier = new Cashier(cashDesk, cashDesk, null, 1, null);

            cashier.AddTovar(120, desk.Abonements, card);
            Assert.Equal(one.CheckRuleStorage.Id, cashier.Rule.Id);
            cashier.AddTovar(120, desk.Abonements, card);
            Assert.Equal(two.CheckRuleStorage.Id, cashier.Rule.Id);
            cashier.Sell(card.Owner, null, 0, 0);
            Assert.Equal(1000 - 2 * Desk.AbonementPrice * 0.8m, Desk.Load(card).Owner.Money.Amount);
        }

        /// <summary>A percent discount type with its check rule, and the good's price in it.</summary>
        static DiscountType RuleDiscount(RuleBase rule, decimal percent, Category good)
        {
            var storage = Stock.CreateInstance<SkiRuleDataObject>();
            storage.Name = "Скидка " + percent + "%";
            storage.Rule = rule;
            RuleAccessor.CreateInstance().Insert(storage);
            var type = Stock.CreateInstance<DiscountType>();
            type.Name = storage.Name;
            type.IsPercent = true;
            type.CheckRuleStorage = storage;
            DiscountTypeAccessor.CreateInstance().Insert(type);
            AdminDb.Tariff(good, percent, type);
            return type;
        }

        /// <summary>
        /// The client's account statement after a season pass paid from the deposit: the line of the payment names the pay
        /// mean and the good (their categories' names).
        /// </summary>
        [Fact]
        public void AccountStatementNamesThePayMeanAndTheGood()
        {
            var desk = new Desk();
            var card = desk.ClientCard(1000);
            var cashier = desk.Cashier();
            cashier.AddTovar(120, desk.Abonements, card);
            cashier.Sell(card.Owner, null, 0, 0);

            var lines = Belvinix.Core.Data.Access.Reports.Client.ClientTransactionAccessor.CreateInstance()
                .SuperAccountTransactionsList(card.Owner.Id, DateTime.Today, DateTime.Today.AddDays(1));

            Assert.Contains(lines, l => l.PayName == Belvinix.Core.Data.Access.Helpers.SkiObjectsHelper.Currency.Name && l.GoodName == desk.Abonements.Name);
        }

        /// <summary>
        /// Receipts of a season pass with a time pattern: the sale's line carries the pattern's name; the receipt of the pass's
        /// return (a line of the client's pass, as the cash desk adds it from the return list) is built.
        /// </summary>
        [Fact]
        public void ReceiptsOfAPassSoldAndReturned()
        {
            var desk = new Desk();
            var pattern = TypeAccessor<TimePattern>.CreateInstance();
            pattern.Name = "Весь день";
            TimePatternAccessor.CreateInstance().Insert(pattern);
            desk.Abonements.AbonementType.TimePatternId = pattern.Id;
            AbonementTypeAccessor.CreateInstance().Update(desk.Abonements.AbonementType);
            var card = desk.ClientCard(1000);

            var cashier = desk.Cashier();
            cashier.AddTovar(120, desk.Abonements, card);
            cashier.VCheck(0, null, 0, 0, 0, null, 0, 0, true, 0, null);
            Assert.Equal("Весь день", ((GoodsEntryEx)cashier.PrintCheck.Single()).TimePatternName);
            cashier.Sell(card.Owner, null, 0, 0);

            cashier = desk.Cashier();
            var pass = Desk.Load(card).Owner.FindFirst<Abonement>();
            cashier.AddCheckEntry(new ReturnInfo(pass) { Amount = Desk.AbonementPrice, OneAmount = true, BuyCounter = 1 });
            cashier.VCheck(0, null, 0, 0, 0, card, 0, 0, false, 0, null);
            Assert.Equal(pass.Id, ((GoodsEntryEx)cashier.PrintCheck.Single()).Good.Id);
        }

        /// <summary>
        /// A strict ticket: a card of a barcode media type sold on a blank of the desk's reel, with a deposit. The desk finds it
        /// by the blank's set and number and by its code; a reprint for the guest's lift pass paid from the deposit at a
        /// turnstile prints the pass on the next blank, given to the guest, and writes the first one off; a spoilt blank is
        /// written off as a defect (the reel moves on past it).
        /// </summary>
        [Fact]
        public void SoldStrictTicketIsFoundAndWrittenOffAsADefect()
        {
            var desk = new Desk();
            var media = AdminDb.PledgeMedia("Билет " + desk.CashDesk.Name);
            media.CodeEmitType = CodeEmit.BarCode;
            CardMediaTypeAccessor.CreateInstance().Update(media);
            AdminDb.Tariff(media, Desk.Pledge);
            var reel = Stock.CreateInstance<StrictTicketReel>();
            reel.Set = "АБ" + desk.CashDesk.Id;
            reel.Start = reel.Position = 1;
            reel.Step = 1;
            reel.Count = 10;
            StrictTicketReelAccessor.CreateInstance().Insert(reel);
            var card = Card.CreateInstance(AccessDb.NewCode());
            card.MediaType = media;
            var cashier = new Cashier(desk.CashDesk, desk.CashDesk, reel, 1, null);
            cashier.Insert_Card(card, "Гость", true);
            cashier.AddTovar(cashier.AccountStockMoney, card, 100);
            cashier.Sell(null, null, Desk.Pledge + 100, 0);
            var guest = Desk.Load(card).Owner;
            var lift = CoreDb.Category<FacilityType>("Подъёмник " + desk.CashDesk.Name);
            CoreDb.Tariff(lift, 50);
            var turnstile = CoreDb.Point(CheckpointAccessor.CreateInstance(), "Турникет " + desk.CashDesk.Name, CoreDb.Currency, lift);
            TransactionStack pass = null;
            SellFacilityForMoney.Sell(turnstile, guest, turnstile.FindFirst<Facility>(), guest.Money, DateTime.Now, false, null, ref pass);

            var tickets = StrictTicketAccessor.CreateInstance();
            var ticket = tickets.Select(reel.Set, 1);
            Assert.Equal(card.Code, ticket.Code);
            Assert.Equal(ticket.Id, tickets.SelectByCode(card.Code).Id);

            var reprint = Stock.CreateInstance<DefectReason>();
            reprint.Name = "Перепечатать";
            reprint.Reprint = true;
            DefectReasonAccessor.CreateInstance().Insert(reprint);
            var blank = Card.CreateInstance(AccessDb.NewCode());
            blank.MediaType = media;
            ReturnInfo printed = null;
            new Cashier(desk.CashDesk, desk.CashDesk, reel, 1, null).PovtPrint(reprint, ticket, reel, blank, (info, code) => printed = info);
            Assert.Equal(new object[] { StockName.Facility, 50m }, new object[] { printed.Stock.StockType, printed.Amount });
            Assert.Equal(guest.Id, tickets.Select(reel.Set, 2).Owner.Id);
            Assert.Equal(card.Code, DefectAccessor.CreateInstance().Select(reel.Set, 1).CardCode);

            var spoilt = Stock.CreateInstance<DefectReason>();
            spoilt.Name = "Замят";
            spoilt.Action = CounterAction.Subtract;
            DefectReasonAccessor.CreateInstance().Insert(spoilt);
            new Cashier(desk.CashDesk, desk.CashDesk, reel, 1, null).PovtPrint(spoilt, tickets.Select(reel.Set, 2), reel, null, null);
            Assert.Equal(blank.Code, DefectAccessor.CreateInstance().Select(reel.Set, 2).CardCode);
            Assert.Equal(4, StrictTicketReelAccessor.CreateInstance().SelectByKey(reel.Id).Position);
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
        /// The return list of a client with a season pass and a counted good bought from the deposit in two sales (180, then
        /// 200): the pass and one line per sale at its price; the desk takes the first one back, paying its price onto the deposit,
        /// and the later sale stays listed.
        /// </summary>
        [Fact]
        public void CountGoodBoughtTwiceIsListedPerSaleAndReturned()
        {
            var desk = new Desk();
            var cashDesk = desk.WithGood();
            var card = desk.ClientCard(1000);
            var cashier = new Cashier(cashDesk, cashDesk, null, 1, null);
            cashier.AddTovar(120, cashDesk.FindFirst<AbonementTypeStock>(), card);
            cashier.Sell(card.Owner, null, 0, 0);
            GoodLine(cashDesk, card, 180).Sell(card.Owner, null, 0, 0);
            GoodLine(cashDesk, card, 200).Sell(card.Owner, null, 0, 0);

            var infos = ReturnHelper.GetReturnInfo(Desk.Load(card).Owner);
            Assert.Contains(infos, i => i.Stock is Abonement);
            var goods = infos.Where(i => i.Stock is CountGood).ToList();
            Assert.Equal(new[] { 180m, 200m }, goods.Select(i => i.Amount));
            cashier = new Cashier(cashDesk, cashDesk, null, 1, null);
            cashier.AddCheckEntry(goods[0]).ToAccount = true;
            cashier.Return();

            var client = Desk.Load(card).Owner;
            Assert.Equal(1000 - Desk.AbonementPrice - 200, client.Money.Amount);
            Assert.Equal(1, client.FindFirst<CountGood>().Amount);
            Assert.Equal(200m, ReturnHelper.GetReturnInfo(client).Single(i => i.Stock is CountGood).Amount);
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

        /// <summary>
        /// The desk asks before each close whether the account may be closed (Cashier.CanClose reads the open bookings
        /// through a data context it never closes), receipt after receipt in one process: the open connections stay flat.
        /// </summary>
        [Fact]
        public void ClosingAccountsOneAfterAnotherKeepsTheConnectionsFlat()
        {
            var card = new Desk().ClientCard(100);
            Assert.True(Cashier.CanClose(card));
            var open = OpenConnections();
            for (var i = 0; i < 10; i++)
                Cashier.CanClose(card);
            Assert.Equal(open, OpenConnections());
        }

        static long OpenConnections()
        {
            using (var db = new BLToolkit.Data.DbManager())
                return db.SetCommand("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database()").ExecuteScalar<long>();
        }

        /// <summary>
        /// Lines the desk posts by their kind, each on a receipt of its own: a card sold (not against a pledge) goes to a new
        /// client; an entry to a paid zone records the visit; a locker and an insurance go to the client, paid from the deposit.
        /// </summary>
        [Theory]
        [InlineData("sold card")]
        [InlineData("zone")]
        [InlineData("locker")]
        [InlineData("insurance")]
        public void ReceiptLineIsPosted(string line)
        {
            var desk = new Desk();
            var card = desk.ClientCard(1000);
            var dt = DateTime.Now;
            Cashier cashier;
            switch (line)
            {
                case "sold card":
                    var media = Stock.CreateInstance<CardMediaType>();
                    media.Name = "Продажная " + desk.CashDesk.Name;
                    media.SellAction = CardSellAction.Sell;
                    CardMediaTypeAccessor.CreateInstance().Insert(media);
                    AdminDb.Tariff(media, 50);
                    card = Card.CreateInstance(AccessDb.NewCode());
                    card.MediaType = media;
                    CardAccessor.RegisterCard(card, desk.CashDesk.SuperAccount);
                    cashier = desk.Cashier();
                    cashier.Insert_Card(Desk.Load(card), "Петров", true);
                    cashier.Sell(null, null, 50, 0);
                    Assert.Equal("Петров", Desk.Load(card).Owner.Name);
                    return;
                case "zone":
                    var zone = Save(Stock.CreateInstance<PaidZone>(), "Бассейн");
                    AdminDb.Tariff(zone, 100);
                    var deskWithZone = desk.With(AccountStock.CreateInstances(zone).ToArray());
                    cashier = new Cashier(deskWithZone, deskWithZone, null, 1, null);
                    Enter(cashier, card, zone);
                    break;
                case "locker":
                    var locker = Stock.CreateInstance<Locker>();
                    locker.Resource = Save(Stock.CreateInstance<LockerType>(), "Шкафчик");
                    locker.Amount = 1;
                    AdminDb.Tariff(locker.Resource, 70);
                    var deskWithLocker = desk.With(locker);
                    cashier = new Cashier(deskWithLocker, deskWithLocker, null, 1, null);
                    cashier.AddTovar(deskWithLocker.FindFirst<Locker>(), card, 1, null, PriceManager.Instance.InitPriceContext(locker.Resource, null, null, 1, dt, dt, dt, card.Owner));
                    break;
                default:
                    var day = TypeAccessor<TimePattern.FromSell>.CreateInstance();
                    day.Name = "Сутки";
                    day.Duration = 24 * 60;
                    TimePatternAccessor.CreateInstance().Insert(day);
                    var insurance = Stock.CreateInstance<Insurance>();
                    insurance.StockCategory = Save(Stock.CreateInstance<InsuranceCategory>(), "Страховка", day);
                    insurance.IsActive = true;
                    AdminDb.Tariff(insurance.StockCategory, 40);
                    var deskWithInsurance = desk.With(insurance);
                    cashier = new Cashier(deskWithInsurance, deskWithInsurance, null, 1, null);
                    var pc = PriceManager.Instance.InitPriceContext(insurance.StockCategory, null, null, 1, dt, dt, dt, card.Owner);
                    cashier.AddTovar(deskWithInsurance.FindFirst<Insurance>(), card, 1, PriceManager.Instance.Calculate(pc), pc, GoodsEntryEx.TypeGood.Insurance, "", true, null, null, false, true);
                    break;
            }

            cashier.Sell(card.Owner, null, 0, 0);

            var client = Desk.Load(card).Owner;
            Assert.Equal(1, client.FindFirst<PaidZoneVisit>()?.Amount ?? client.FindFirst<Locker>()?.Amount ?? client.FindFirst<Insurance>().Amount);
            Assert.Equal(line == "locker" ? 930 : line == "insurance" ? 960 : 1000, client.Money.Amount);
        }

        /// <summary>A locker rented through the seller and given back is rented again to another client (its booking found by the locker).</summary>
        [Fact]
        public void ReturnedLockerIsRentedAgain()
        {
            var desk = new Desk();
            var locker = Stock.CreateInstance<Locker>();
            locker.Resource = Save(Stock.CreateInstance<LockerType>(), "Шкафчик");
            locker.Amount = 2;
            AdminDb.Tariff(locker.Resource, 70);
            var cashDesk = desk.With(locker);
            var seller = new SellActionsControllerBase();
            for (var i = 0; i < 2; i++)
            {
                var client = desk.ClientCard(1000).Owner;
                var dt = DateTime.Now;
                var pc = PriceManager.Instance.InitPriceContext(locker.Resource, null, null, 1, dt, dt, dt, client);
                var span = seller.SellResource(client, cashDesk, cashDesk.FindFirst<Locker>(), pc, PriceManager.Instance.Calculate(pc), dt, null, null, null);
                client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
                Assert.Equal(930, client.Money.Amount);

                seller.ReturnResource(client, cashDesk, cashDesk.FindFirst<Locker>(), 0, span, DateTime.Now);
                Assert.Equal(0, SuperAccountAccessor.CreateInstance().SelectByKey(client.Id).FindFirst<Locker>().Amount);
            }
        }

        /// <summary>The client's entry to the paid zone, a line of the receipt.</summary>
        static void Enter(Cashier cashier, Card card, PaidZone zone)
        {
            var option = TypeAccessor<PaidZoneOption>.CreateInstance();
            option.ZoneId = zone.Id;
            ZoneProperty property;
            cashier.AddZoneInOut(card, zone, true, true, new EditableList<PaidZoneOption> { option }, out property);
        }

        static T Save<T>(T category, string name, TimePattern pattern = null) where T : Category
        {
            category.Name = name;
            var timable = category as TimableCategory;
            if (timable != null)
                timable.TimePattern = pattern;
            using (var db = Belvinix.Tests.Model.ModelDb.Open())
                return Belvinix.Tests.Model.ModelDb.Insert(db, category);
        }

        /// <summary>Season passes generated for sale elsewhere: codes by the media type's own algorithm, each card with a client found by it.</summary>
        [Fact]
        public void PassesAreGeneratedWithTheMediaTypesAlgorithm()
        {
            var desk = new Desk();
            var media = Stock.CreateInstance<CardMediaType>();
            media.Name = "Билет " + desk.CashDesk.Name;
            media.CodePrefix = "77";
            media.CodeLength = 12;
            CardMediaTypeAccessor.CreateInstance().Insert(media);

            var tickets = TicketsExportController.Generate(desk.CashDesk, CardMediaTypeAccessor.CreateInstance().SelectByKey(media.Id), desk.Abonements.AbonementType, 2, null, null, null);

            Assert.Equal(2, tickets.Count);
            Assert.All(tickets, t => Assert.StartsWith("77", t.Code));
            Assert.All(tickets, t => Assert.NotNull(SuperAccountAccessor.CreateInstance().GetClient(t.Code).FindFirst<Abonement>()));
        }

        /// <summary>The card registry (code and name of each card) lists a card of the desk.</summary>
        [Fact]
        public void CardRegistryListsTheCards()
        {
            var card = new Desk().NewCard();

            Assert.Contains(card.Code + ";", JackpotHelper.DoCardRegistry(ALVITIA.Common.CardStuff.CodeConvert.None, "Код", "Имя", ";").ToString());
        }

        /// <summary>The jackpot export pays the debts of the clients with an external id and leaves a debtor without one alone.</summary>
        [Fact]
        public void JackpotExportTakesDebtorsWithAnExternalId()
        {
            var desk = new Desk();
            var withId = desk.ClientCard(-50).Owner;
            withId.ExternalId = "J" + withId.Id;
            SuperAccountAccessor.CreateInstance().Update(withId);
            var withoutId = desk.ClientCard(-30).Owner;

            var payData = JackpotHelper.DoExport(desk.CashDesk, new ALVITIA.Common.Log.SimpleLogger(), false, ALVITIA.Common.CardStuff.CodeConvert.None);

            Assert.Equal(50, payData.PayEntries.Single(e => e.ExternalId == withId.ExternalId).Amount);
            Assert.DoesNotContain(payData.PayEntries, e => string.IsNullOrEmpty(e.ExternalId));
            Assert.Equal(-30, SuperAccountAccessor.CreateInstance().SelectByKey(withoutId.Id).Money.Amount);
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
            // the stand-in runs as its own program, as the licence server does
            var server = new Belvinix.Tests.Misc.RefusingServerProcess();
            Desk.SetLicenceServer(server.Url);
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
                server.Dispose();
            }
        }
    }
}
