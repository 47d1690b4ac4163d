using Xunit;

namespace Belvinix.Tests.CashDesk
{
    using Belvinix.Core.Data.Access;
    using Belvinix.Core.SkiKassir;

    [Collection("CashDesk")]
    public class CashierTests
    {
        /// <summary>Receipts at the desk: money onto a client's card deposit for cash, then the card back and the account closed.</summary>
        [Fact]
        public void DepositTopUpForCash_ThenReturnClosesTheAccount()
        {
            var desk = new Desk();
            var card = desk.ClientCard(200);

            var cashier = desk.Cashier();
            cashier.AddTovar(cashier.AccountStockMoney, card, 500);
            cashier.Sell(null, null, 500, 0);

            card = Desk.Load(card);
            Assert.Equal(700, Cashier.Vsego(card));

            cashier = desk.Cashier();
            cashier.AddTovar(cashier.AccountStockMoney, card, 0, GoodsEntryEx.TypeGood.Close);
            cashier.Return();
            card = Desk.Load(card);
            Assert.Equal(0, Cashier.Vsego(card));
        }
    }
}
