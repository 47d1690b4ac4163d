/*
 * Throws AccountStockNotEnoughException when a stock amount is below the needed amount, giving a
 * log text and a display text with the shortfall. For example, stock 3 and need 5 end the display
 * text with 3-5=-2.
 */
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Transaction.Terminators
{
    public class AccountStockEnoughTerminator
    {
        public static void AssertStockEnough(decimal neededAmount, decimal stockAmount, string messagePrefix, string displayMessagePrefix)
        {
            // Equal amounts pass.
            if (stockAmount >= neededAmount)
                return;

            string exMessage = string.Format("{0}.Сейчас {1} , требуется {2}", messagePrefix, stockAmount, neededAmount);
            string displayMessage = string.Format("{0}.{1}-{2}={3}", displayMessagePrefix, stockAmount, neededAmount, stockAmount - neededAmount);
            throw new AccountStockNotEnoughException(exMessage, displayMessage);
        }
    }
}
