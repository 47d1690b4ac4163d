using System;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Common;
using Belvinix.Tests.DataAccess;
using BLToolkit.Reflection;
using Xunit;

namespace Belvinix.Tests.Core
{
    /// <summary>Sales through the core's facade (SellActionsControllerBase), as a cash desk or a turnstile host calls it.</summary>
    [Collection("Core")]
    public class SellerTests
    {
        public SellerTests()
        {
            AccessDb.Init();
        }

        /// <summary>A season pass of 1000 sold to a client with a 10% discount: the desk takes 900 onto the deposit and sells the pass from it, the discount goes to the client's discount stock.</summary>
        [Fact]
        public void AbonementIsSoldWithTheClientsDiscount()
        {
            var pass = AbonementType.CreateInstance();
            pass.Name = "Абонемент на день";
            pass.DefaultAmountInMinutes = 120;
            AbonementTypeAccessor.CreateInstance().Insert(pass);
            CoreDb.Tariff(pass, 1000m);
            var discount = Stock.CreateInstance<DiscountType>();
            discount.Name = "Скидка 10%";
            discount.IsPercent = true;
            DiscountTypeAccessor.CreateInstance().Insert(discount);
            CoreDb.Tariff(pass, 10m, discount);
            var desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса", CoreDb.Currency, pass, discount);
            var client = CoreDb.Client(desk, CoreDb.Category<CardMediaType>("Карта"), AccessDb.NewCode(), 0m);
            var card = Stock.CreateInstance<Discount>();
            card.DiscountType = discount;
            card.Owner = client;
            DiscountAccessor.CreateInstance().Insert(card);

            new SellActionsControllerBase { UseDiscount = true }.SellAbonement(pass, null, 120, desk, client, DateTime.Now);

            client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
            Assert.Single(client.FindAll<Abonement>());
            Assert.Equal(0m, client.Money.Amount);
            Assert.Equal(100m, client.FindFirst<Discount>().Amount);
            Assert.Equal(900m, CashDeskAccessor.CreateInstance().SelectByKey(desk.Id).FindFirst<Money>().Amount);
        }

        /// <summary>An insurance (a category activated from the sale for a day) sold through the seller: paid onto the deposit and from it, the client holds it from now.</summary>
        [Fact]
        public void InsuranceIsSold()
        {
            var pattern = TypeAccessor<TimePattern>.CreateInstance();
            pattern.Name = "Сутки с продажи";
            pattern.Type = TimePatternType.FromSell;
            pattern.Duration = 1440;
            TimePatternAccessor.CreateInstance().Insert(pattern);
            var insurance = TypeAccessor<InsuranceCategory>.CreateInstance();
            insurance.Name = "Страховка на день";
            insurance.TimePattern = pattern;
            InsuranceCategoryAccessor.CreateInstance().Insert(insurance);
            CoreDb.Tariff(insurance, 150m);
            var desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса", CoreDb.Currency, insurance);
            var client = CoreDb.Client(desk, CoreDb.Category<CardMediaType>("Карта"), AccessDb.NewCode(), 0m);

            new SellActionsControllerBase().SellInsurance(insurance, desk, client, DateTime.Now);

            client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
            var sold = client.FindFirst<Insurance>(insurance);
            Assert.True(sold.Start <= DateTime.Now && sold.End > DateTime.Now);
            Assert.Equal(0m, client.Money.Amount);
            Assert.Equal(150m, CashDeskAccessor.CreateInstance().SelectByKey(desk.Id).FindFirst<Money>().Amount);
        }
    }
}
