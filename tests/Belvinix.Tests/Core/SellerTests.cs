using System;
using System.Linq;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.SkiRules;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Tests.DataAccess;
using BLToolkit.Data;
using BLToolkit.Reflection;
using Xunit;

namespace Belvinix.Tests.Core
{
    using CashDesk = Belvinix.Core.Data.Model.ServicePoints.CashDesk;

    /// <summary>Sales through the core's facade (SellActionsControllerBase), as a cash desk or a turnstile host calls it.</summary>
    [Collection("Core")]
    public class SellerTests
    {
        public SellerTests()
        {
            AccessDb.Init();
        }

        /// <summary>A season-pass type of two hours with its price.</summary>
        static AbonementType Pass(string name, decimal price)
        {
            var pass = AbonementType.CreateInstance();
            pass.Name = name;
            pass.DefaultAmountInMinutes = 120;
            AbonementTypeAccessor.CreateInstance().Insert(pass);
            CoreDb.Tariff(pass, price);
            return pass;
        }

        static SuperAccount Client(CashDesk desk)
        {
            return CoreDb.Client(desk, CoreDb.Category<CardMediaType>("Карта"), AccessDb.NewCode(), 0m);
        }

        /// <summary>A season pass of 1000 sold to a client with a 10% discount: the desk takes 900 onto the deposit and sells the pass from it, the discount goes to the client's discount stock.</summary>
        [Fact]
        public void AbonementIsSoldWithTheClientsDiscount()
        {
            var pass = Pass("Абонемент на день", 1000m);
            var discount = Stock.CreateInstance<DiscountType>();
            discount.Name = "Скидка 10%";
            discount.IsPercent = true;
            DiscountTypeAccessor.CreateInstance().Insert(discount);
            CoreDb.Tariff(pass, 10m, discount);
            var desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса", CoreDb.Currency, pass, discount);
            var client = Client(desk);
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

        /// <summary>A desk whose policy for short money is Deny (or Forbid) refuses a pass the deposit does not cover, as Exception
        /// does: nothing is sold or moved.</summary>
        [Fact]
        public void ShortSaleIsRefusedUnderTheDenyPolicy()
        {
            var pass = Pass("Абонемент на день", 350m);
            var desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса", CoreDb.Currency, pass);
            var client = CoreDb.Client(desk, CoreDb.Category<CardMediaType>("Карта"), AccessDb.NewCode(), 150m);
            var seller = new SellActionsControllerBase { AutoSellMoney = false, MoneyNotEnough = MoneyNotEnoughPolitics.Deny };

            var error = Assert.Throws<ControllerException>(() => seller.SellAbonement(pass, null, 120, desk, client, DateTime.Now));
            Assert.IsType<NotEnoughMoneyException>(error.InnerException);

            client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
            Assert.Empty(client.FindAll<Abonement>());
            Assert.Equal(150m, client.Money.Amount);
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
            var client = Client(desk);

            new SellActionsControllerBase().SellInsurance(insurance, desk, client, DateTime.Now);

            client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
            var sold = client.FindFirst<Insurance>(insurance);
            Assert.True(sold.Start <= DateTime.Now && sold.End > DateTime.Now);
            Assert.Equal(0m, client.Money.Amount);
            Assert.Equal(150m, CashDeskAccessor.CreateInstance().SelectByKey(desk.Id).FindFirst<Money>().Amount);
        }

        /// <summary>
        /// A prize rule: a day pass bought for money gives a 30-day pass of one zone. After the sale through the seller the
        /// prize is sold free from the same desk, and the rule's use is logged.
        /// </summary>
        [Fact]
        public void PrizeRuleGivesItsPrizeAfterTheSale()
        {
            var day = Pass("Абонемент на день", 1000m);
            var month = Pass("1 зона, 30 дней", 5000m);
            var desk = CoreDb.Point(CashDeskAccessor.CreateInstance(), "Касса", CoreDb.Currency, day, month);
            var rule = new TransactionProcessingRule
            {
                Name = "Месяц в подарок",
                IsActive = true,
                From = DateTime.Now.AddDays(-1),
                To = DateTime.Now.AddDays(1),
                MaxUsed = 1,
                SpanMinutes = 1440,
                PrizeStockType = StockName.Abonement1Zone30Days,
                PrizeCategoryId = month.Id,
            };
            rule.ListGoods.Add(new TransactionProcessingRule.AccountStockRule { CategoryId = day.Id, MinAmount = 1, StockName = StockName.Abonement });
            rule.ListPayment.Add(new TransactionProcessingRule.AccountStockRule { CategoryId = CoreDb.Currency.Id, MinAmount = 1000, StockName = StockName.Money });
            var rules = TransactionProcessingRuleAccessor.CreateInstance();
            rules.Insert(rule);
            try
            {
                var client = Client(desk);

                new SellActionsControllerBase().SellAbonement(day, null, 120, desk, client, DateTime.Now);

                client = SuperAccountAccessor.CreateInstance().SelectByKey(client.Id);
                Assert.Single(client.FindAll<Abonement>(), a => a.StockCategory.Id == month.Id);
                Assert.Equal(0m, client.Money.Amount);
                using (var db = new DbManager())
                    Assert.Equal(1, db.GetTable<TransactionProcessingRuleLog>().Count(l => l.TransactionProcessingRuleId == rule.TransactionProcessingRuleId && l.SuperAccountId == client.Id));
            }
            finally
            {
                // правила действуют на все продажи: после пробы правило снимается
                rules.Delete(rule);
            }
        }
    }
}
