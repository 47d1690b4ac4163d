using Belvinix.Core.Data.Model.Pos;
using Xunit;

namespace Belvinix.Tests.Model
{
    [Collection("Model")]
    public class CheckTests
    {
        /// <summary>Empty lines taken off a receipt (a zero and a negative price) take their amounts off its sum.</summary>
        [Fact]
        public void EmptyLinesLeaveTheSumWithTheirLines()
        {
            var check = new Check();
            check.Add(new GoodsEntry("Абонемент", 300, 1, 1));
            check.Add(new GoodsEntry("Скидка", -50, 1, 1));
            check.Add(new GoodsEntry("Подарок", 0, 1, 1));

            check.RemoveEmptyString();

            Assert.Equal("Абонемент", Assert.Single(check).Text);
            Assert.Equal(300, check.Sum);
        }
    }
}
