/*
 * Checks how stock and status enums are shown and named. LocalizedEnumConverter turns a value into
 * its resource caption and back again. Alternative StockName spellings compare equal to their main
 * value and share its measure and category. StockNameExtension's lists hold each stock only once,
 * and its category lookups reject stocks that have no category.
 */
using System;
using System.Linq;
using ALVITIA.Common.Caption;
using Belvinix.Common;
using Belvinix.Common.PlaceSelection;
using Xunit;

namespace Belvinix.Tests.Common
{
    public class CaptionTests
    {
        // Подпись значения, как ее показывает интерфейс (TypeConverter перечисления), из .resx своего класса подписей.
        [Theory]
        [InlineData(TimePatternType.FromSell, "С момента продажи")]
        [InlineData(StockName.Currency, "Несл. ед")]
        [InlineData(PlaceStatus.Occupied, "Занято")]
        [InlineData(StockName.Money, "Денежные средства")]
        public void EnumValueShowsItsResourceCaption(object value, string caption)
        {
            // The value is passed as object, so the converter must find its enum type on its own
            // before looking up the caption.
            Assert.Equal(caption, LocalizedEnumConverter.EnumToString(value));
        }

        [Fact]
        public void CaptionIsReadBackToTheValue()
        {
            Assert.Equal(TimePatternType.FromSell, LocalizedEnumConverter.StringToEnum<TimePatternType>("С момента продажи"));
        }

        // Другое написание вида учета (CountGood у 007, TMoney у 005) - тот же вид: те же единица и категория.
        [Theory]
        [InlineData(StockName.CountGood, StockName.CountGoods, StockName.CountGoodsCategory)]
        [InlineData(StockName.TMoney, StockName.Money, StockName.Currency)]
        public void OtherSpellingIsTheSameStock(StockName stock, StockName same, StockName category)
        {
            // The two values are equal, so the alternative spelling has the same underlying
            // number, and anything keyed by the value treats both as one stock.
            Assert.Equal(same, stock);
            Assert.Equal("Count", stock.Measure());
            Assert.Equal(category, stock.GetCategory());
        }

        [Fact]
        public void StockListsHoldEachStockOnce()
        {
            var goods = StockNameExtension.Goods();
            Assert.Equal(goods.Count, goods.Distinct().Count());
            Assert.Contains(StockName.Money, StockNameExtension.Pays());
            // Single fails if the category list holds CountGoodsCategory twice, for instance once
            // under each of its spellings.
            Assert.Single(StockNameExtension.Categories(), c => c == StockName.CountGoodsCategory);
        }

        [Fact]
        public void OnlyGoodsAndPayMeansHaveACategory()
        {
            // A stock that is neither a good nor a pay means throws ArgumentException instead of
            // getting a default category.
            Assert.Throws<ArgumentException>(() => StockName.CashDesk.GetCategory());
            Assert.Throws<ArgumentException>(() => StockName.Money.GetCategoryTargets());
        }
    }
}
