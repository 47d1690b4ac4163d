using Xunit;

namespace Belvinix.Tests.CashDesk
{
    [Collection("CashDesk")]
    public class CashierTests
    {
        /// <summary>A receipt at the desk: money onto a client's card deposit, paid in cash.</summary>
        [Fact]
        public void DepositTopUpForCash()
        {
            var desk = new Desk();
            var card = desk.ClientCard(200);

            var cashier = desk.Cashier();
            cashier.AddTovar(cashier.AccountStockMoney, card, 500);
            cashier.Sell(null, null, 500, 0);

            Assert.Equal(700, Desk.Load(card).Owner.Money.Amount);
        }
    }
}
