/*
 * Checks that a money stock can cover a cost, counting pending transactions and overdraft.
 * AssertStockEnough starts from the stock's Amount and can take out what the transaction stack
 * already moves out of it and add what it moves in. It adds the overdraft and throws
 * NotEnoughMoneyException when the total is below cost minus discount. GetMoneyNotEnoughException
 * builds the log and display texts from those figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;

namespace Belvinix.Core.Transaction.Terminators
{
    public class MoneyEnoughTerminator
    {

        public static void AssertStockEnough(AccountStock m, decimal overdraft, decimal totalCost, decimal discount, bool checkStack, TransactionStack ts, bool allowMoneyNull = false, string whatNeed = null)
        {
            // An empty or null whatNeed falls back to the resource text for money.
            if (string.IsNullOrEmpty(whatNeed))
                whatNeed = Resources.MoneyEnoughTerminator_AssertMoneyEnough_Money;

            decimal outgone = 0M;
            decimal income = 0M;


            // предварительный данные из стека транзакций
            if (m != null && checkStack)
            {
                // A stack is required only when the stack is to be counted for a non-null stock.
                if (ts == null) throw new ArgumentNullException("ts");

                //тут нет проверки явлется ли транзакция из стека минусовой
                decimal? optOverdraft = MinOverdraft(ts, m.StockType);
                // When the stack has qualifying priced entries, their smallest overdraft replaces
                // the overdraft argument.
                overdraft = optOverdraft ?? overdraft;

                // An Id of 0 cannot identify the stock, so entries are matched by equality with m;
                // otherwise they are matched by Id, which also catches other instances of the same
                // stock.
                if (m.Id == 0)
                {
                    outgone = ts.Where(detail => detail.From != null && detail.From == m).Sum(detail => detail.Amount);
                    income = ts.Where(detail => detail.To != null && detail.To == m).Sum(detail => detail.Amount);
                }
                else
                {
                    outgone = ts.Where(detail => detail.From != null && detail.From.Id == m.Id).Sum(detail => detail.Amount);
                    income = ts.Where(detail => detail.To != null && detail.To.Id == m.Id).Sum(detail => detail.Amount);
                }
            }
            // A null stock is allowed only with allowMoneyNull, and then counts as 0.
            if (m == null && !allowMoneyNull)
                throw new ArgumentNullException("m");


            decimal stockAmount = m != null ? m.Amount : 0;
            stockAmount -= outgone;
            stockAmount += income;
            // For example, Amount 100, outgone 30, income 10 and overdraft 50 give 130. A
            // totalCost of 150 with a discount of 10 needs 140, so this throws with a money-have
            // figure of 80.
            stockAmount += overdraft;

            decimal needed = totalCost - discount;

            if (stockAmount < needed)
            {
                // The overdraft is taken off here because GetMoneyNotEnoughException adds it back
                // to show the full available sum.
                throw GetMoneyNotEnoughException(whatNeed, m, stockAmount - overdraft, needed, totalCost, overdraft);
            }
        }


        public static decimal? MinOverdraft(TransactionStack stack, StockName type = StockName.TMoney)
        {
            // Only double-sided entries taking from a stock of the given type, whose owner is
            // operatable and that carry a price stack, count.
            IEnumerable<Controllers.TransactionStuff.TransactionInfo> rentStockOuts = stack.Where(
                    entry => entry.TransactionType == TransactionType.DoubleSided
                             && entry.From.StockType == type 
                             && entry.From.Owner.IsOperatable
                             && entry.PriceStack != null
                );

            // Null, not 0, tells the caller to keep its own overdraft.
            if (!rentStockOuts.Any())
                return null;

            decimal minOverdraft = rentStockOuts.Min(a => a.PriceStack.Overdraft);
            return minOverdraft;
        }

        public static NotEnoughMoneyException GetMoneyNotEnoughException(string whatNeed, AccountStock targetPay, decimal moneyHave, decimal moneyMustHave, decimal price, decimal overdraft)
        {
            // Rebuilds the available total, overdraft included, from the figures AssertStockEnough
            // passed.
            decimal stock = moneyHave + overdraft;

            string exceptionMessage = string.Format(Resources.MoneyEnoughTerminator_LongMessageFormat,
                            stock, 
                            targetPay == null ? Resources.MoneyEnoughTerminator_GetMoneyNotEnoughException_Nothing : targetPay.StockCategory.Name, moneyMustHave, whatNeed,
                             overdraft == 0 ? string.Empty : string.Format(Resources.MoneyEnoughTerminator_GetMoneyNotEnoughException_Overdraft, overdraft)
                            );

            string dislpayMessageFormatString = Resources.MoneyEnoughTerminator_DisplayMessafe_f0;
            // The two-decimal format is chosen when any shown figure has a fraction, for example a
            // price of 10.5; whole figures use the plain format.
            if (stock != Math.Round(stock) || moneyMustHave != Math.Round(moneyMustHave)
                || price != Math.Round(price) || overdraft != Math.Round(overdraft))
            {
                dislpayMessageFormatString = Resources.MoneyEnoughTerminator_DisplayMessage_f2;
            }
            // The third value, stock minus what is needed, is the negative shortfall.
            string displayMessage = String.Format(dislpayMessageFormatString, stock,
                                                  price, stock - moneyMustHave, whatNeed);

            // For MoneyBase stocks, the MessageHelper text replaces the formatted display message.
            if (targetPay is MoneyBase)
            {
                displayMessage = MessageHelper.NotEnoughMoney(stock, price, stock - moneyMustHave, overdraft);
            }

            var ex = new NotEnoughMoneyException(exceptionMessage, displayMessage, moneyMustHave, stock);
            return ex;
        }
        
    }
}
