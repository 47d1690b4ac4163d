/*
 * Builds the shared state for the card plug-in tests once per collection. It creates a restaurant
 * cash desk carrying a bonus stock and an active counted good whose category has a tariff, adds a
 * card media type, and saves the processor's config file next to the running assembly. The
 * processor is constructed only after the config is saved, so it reads a file that points at this
 * desk and the test database. Client then creates one client at that desk with personal data, a
 * card, money and bonuses, and returns the card code for the requests.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Belvinix.Tests.CardPlugin
{
    using Belvinix.CashDesk.External;
    using Belvinix.Common;
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.CountGoods;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Tests.DataAccess;
    using ALVITIA.Common;
    using Desk = Belvinix.Core.Data.Model.ServicePoints.CashDesk;

    /// <summary>
    /// The restaurant's cash desk as the administration sets it up (money, bonus and the restaurant good with its tariff),
    /// the processor's config file beside the program pointing at it, and the processor the HTTP service loads.
    /// </summary>
    public class CardPluginFixture
    {
        /// <summary>
        /// The account kinds the POS sends in a transaction's Kind attribute. They go into the
        /// config as Deposit and Bonus, which is how the processor tells money postings from bonus
        /// postings.
        /// </summary>
        public const int DepositKind = 1, BonusKind = 2;

        public readonly Desk Desk;
        public readonly CardMediaType Media;
        /// <summary>
        /// The folder the processor takes holder photos from. The tests write each photo here as
        /// the client id with a .jpg extension.
        /// </summary>
        public readonly string PhotoPath = Path.Combine(Path.GetTempPath(), "belvinix-card-photos");
        public readonly SkiBelvinix2CardProcessor Processor;

        public CardPluginFixture()
        {
            var desk = AdminDb.CashDesk("Ресторан", "Ресторан");
            var deskAccessor = CashDeskAccessor.CreateInstance();
            // A bonus type is created only when none exists, so repeated runs on one database add
            // no second one.
            if (SkiObjectsHelper.Bonus == null)
            {
                var bonusType = Stock.CreateInstance<BonusType>();
                bonusType.Name = "Бонусы";
                BonusTypeAccessor.CreateInstance().Insert(bonusType);
            }
            var bonus = Stock.CreateInstance<Bonus>();
            bonus.BonusType = SkiObjectsHelper.Bonus;
            deskAccessor.InsertDetail(desk, bonus);
            var food = CountGoodCategory.CreateInstance();
            food.Name = "Питание " + desk.Name;
            CountGoodCategoryAccessor.CreateInstance().Insert(food);
            AdminDb.Tariff(food, 1);
            var good = Stock.CreateInstance<CountGood>();
            good.Category = food;
            good.IsActive = true;
            deskAccessor.InsertDetail(desk, good);

            Media = AdminDb.PledgeMedia("Карта " + desk.Name);
            // The desk is read back by key after its bonus and good details were inserted.
            Desk = deskAccessor.SelectByKey(desk.Id);

            Directory.CreateDirectory(PhotoPath);
            var config = new SkiBelvinix2CardProcessorConfig
            {
                ConnectionString = AccessDb.ConnectionString, CashDeskId = Desk.Id, Deposit = DepositKind, Bonus = BonusKind,
                TransactionControl = true, PhotoPath = PhotoPath,
            };
            // This replaces the first map entry, so it relies on a new config already holding one.
            // Unit 2 maps to this desk. Unit 3 maps to desk id -1, where no card can be found.
            config.CashDeskMap[0] = new CashDeskMap { UnitNumber = "2", CashDeskId = Desk.Id };
            config.CashDeskMap.Add(new CashDeskMap { UnitNumber = "3", CashDeskId = -1 });
            // Saved beside the entry assembly, or beside the processor's own assembly when
            // GetEntryAssembly returns null, as it can under a test runner. The processor looks
            // for its config beside the program.
            ConfigManager.Save(Path.Combine((Assembly.GetEntryAssembly() ?? typeof(SkiBelvinix2CardProcessor).Assembly).GetPath(),
                "SkiBelvinix2CardProcessor.config"), config);
            Processor = new SkiBelvinix2CardProcessor();
        }

        /// <summary>
        /// A client as the cash desk serves one: the account with personal data, a card handed out, money put on the deposit
        /// and bonuses credited (the sell actions of the core).
        /// </summary>
        public SuperAccount Client(string lastName, string email, decimal money, decimal bonus, out string code)
        {
            var client = Stock.CreateInstance<SuperAccount>();
            client.Type = SuperAccountType.Client;
            client.Name = lastName;
            SuperAccountAccessor.CreateInstance().Insert(client);
            var info = Stock.CreateInstance<PersonalInfo>();
            info.SuperAccountId = client.Id;
            info.LastName = lastName;
            info.FirstName = "Иван";
            info.SecondName = "Петрович";
            info.Email = email;
            PersonalInfoAccessor.CreateInstance().Insert(info);

            // Every card gets a fresh code, so the many clients the tests create never share one.
            var card = Card.CreateInstance(AccessDb.NewCode());
            card.MediaType = Media;
            var actions = new SellActionsControllerBase();
            actions.GiveCard(card, Desk, client);
            // Amounts here are in roubles, while the card interface reports kopecks. For example,
            // 1000 here is read back as 100000.
            actions.SellMoney(money, Desk, client);
            actions.SellBonus(bonus, Desk, client);
            code = card.Code;
            return client;
        }
    }

    /// <summary>
    /// Every class in this collection shares the one fixture, its database rows and its config
    /// file, so the collection runs with parallelization disabled.
    /// </summary>
    [CollectionDefinition("CardPlugin", DisableParallelization = true)]
    public class CardPluginCollection : ICollectionFixture<CardPluginFixture>
    {
    }
}
