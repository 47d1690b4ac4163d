using Xunit;

namespace Belvinix.Tests.CashDesk
{
    using Belvinix.Common;
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.Data.Access.Helpers;
    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.ServicePoints;
    using Belvinix.Core.SkiKassir;
    using Belvinix.Tests.DataAccess;

    [CollectionDefinition("CashDesk", DisableParallelization = true)]
    public class CashDeskCollection
    {
    }

    /// <summary>
    /// A cash desk as the administration sets it up, written through the accessors: organisation, desk with its money and
    /// season-pass stocks, card media type and tariffs in the default currency, a calendar covering today.
    /// </summary>
    public class Desk
    {
        public const decimal Pledge = 100, AbonementPrice = 300;

        public readonly CashDesk CashDesk;
        public readonly CardMediaType Media;
        public readonly AbonementTypeStock Abonements;

        public Desk()
        {
            var desk = AdminDb.CashDesk("Курорт", "Касса");
            var deskAccessor = CashDeskAccessor.CreateInstance();
            Media = AdminDb.PledgeMedia("Карта " + desk.Name);
            AdminDb.Tariff(Media, Pledge);

            var abonementType = AbonementType.CreateInstance();
            abonementType.Name = "Абонемент " + desk.Name;
            abonementType.DefaultAmountInMinutes = 120;
            AbonementTypeAccessor.CreateInstance().Insert(abonementType);
            AdminDb.Tariff(abonementType, AbonementPrice);
            var abonements = Stock.CreateInstance<AbonementTypeStock>();
            abonements.AbonementType = abonementType;
            abonements.IsActive = true;
            deskAccessor.InsertDetail(desk, abonements);

            CashDesk = deskAccessor.SelectByKey(desk.Id);
            Abonements = CashDesk.FindFirst<AbonementTypeStock>();
        }

        /// <summary>The cashier of this desk, registering new cards at sale time, as the cash-desk program opens it.</summary>
        public Cashier Cashier()
        {
            return new Cashier(CashDesk, CashDesk, null, 1, null);
        }

        /// <summary>A new card of the desk's media type, registered to the organisation (a card in the desk's stock).</summary>
        public Card NewCard()
        {
            var card = Card.CreateInstance(AccessDb.NewCode());
            card.MediaType = Media;
            CardAccessor.RegisterCard(card, CashDesk.SuperAccount);
            return Load(card);
        }

        /// <summary>A client with a card of the desk's media type and a deposit (no pledge).</summary>
        public Card ClientCard(decimal deposit)
        {
            var client = Stock.CreateInstance<SuperAccount>();
            client.Type = SuperAccountType.Client;
            client.Name = "Иванов";
            SuperAccountAccessor.CreateInstance().Insert(client);
            MoneyAccessor.CreateInstance().Insert(Money.Create(deposit, SkiObjectsHelper.Currency, client));
            var card = Card.CreateInstance(AccessDb.NewCode());
            card.MediaType = Media;
            CardAccessor.RegisterCard(card, client);
            return Load(card);
        }

        /// <summary>A counted good (a restaurant bill, as the card interface sells it) on the desk, and the desk read anew.</summary>
        public CashDesk WithGood()
        {
            var category = AccessDb.Category(StockName.CountGoodsCategory, "Ресторан " + CashDesk.Name);
            var good = AccessDb.Stock(StockName.CountGoods, CashDesk.SuperAccount.Id, category);
            ServicePointDetailAccessor.CreateInstance<ServicePointDetailAccessor>().Insert(CashDesk.Id, good, StockName.CashDesk);
            return CashDeskAccessor.CreateInstance().SelectByKey(CashDesk.Id);
        }

        /// <summary>Stocks put on the desk (a locker, an insurance, a paid zone's), and the desk read anew.</summary>
        public CashDesk With(params AccountStock[] stocks)
        {
            foreach (var stock in stocks)
                CashDeskAccessor.CreateInstance().InsertDetail(CashDesk, stock);
            return CashDeskAccessor.CreateInstance().SelectByKey(CashDesk.Id);
        }

        /// <summary>The licence server's address in the settings (Storage), or none.</summary>
        public static void SetLicenceServer(string url)
        {
            AccessDb.Execute("DELETE FROM \"Storage\" WHERE \"Key\" = @p0", "DK.License.Server.Host");
            if (url != null)
                AccessDb.Execute("INSERT INTO \"Storage\" (\"Key\", \"Object\") VALUES (@p0, @p1)", "DK.License.Server.Host", url);
        }

        public static Card Load(Card card)
        {
            return CardAccessor.CreateInstance().SelectByCode(card.Code);
        }
    }
}
