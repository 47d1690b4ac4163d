using System;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.MeansOfPay
{
	public class ServicePointMoneyActivity
	{
		public class MoneyMoveResult : AssertSpRightsResult<Money>
		{
			public decimal MoneyAmountToTake = new decimal(0);
			public Money StockForGiveMoney;
			public Money StockForTakeMoney;
		}
		
		public static MoneyMoveResult RegisterMoneyMove(
            TransactionStack ts,
            Money servicePointMoney, Money clientMoney, 
            ServicePoint servicePoint, SuperAccount client, 
            decimal amount, decimal overdraft,
            CheckRightParam checkRightParam,
            MoneyNotEnoughPolitics policy, 
            bool isFromClient, DateTime operationTime, bool isOffline,
            PriceStack ps = null, PriceContext pc = null)
		{
			// Source and destination are the stocks the rights check resolved, not the stocks
			// passed in.
			var anotherStocks = SellerExtensions.AssertSpRights<Money>(
				servicePointMoney, clientMoney, 
				servicePoint, client,
				checkRightParam);


			// O-76897: Насколько помню, в конце 2012 введена возможность вносить деньги со служебными купюрами (например,
			// внесение размена). При этом сумма внесенных средств может оказаться меньше запрошенной. Это может привести к
			// ограничениям, если в данный момент происходит внесение пополнения + внесение размена. Например,  клиент не
			// может погасить абонемент более, чем на сумму тиккера. Нужно разрешить это, но с тем условием, чтобы с тиккера
			// они таки были сняты.
			if (policy == MoneyNotEnoughPolitics.TakeAvailableFormSpStockWithEnoughException && amount != 0)
				MoneyEnoughTerminator.AssertStockEnough(anotherStocks.FoundClientStock, overdraft, amount, 0, true, ts, false, null);

			Money @from;
			Money dest;

			if (isFromClient)
			{
				@from = anotherStocks.FoundClientStock;
				dest = anotherStocks.FoundSpStock;
			}
			else
			{
				@from = anotherStocks.FoundSpStock;
				dest = anotherStocks.FoundClientStock;
			}

			decimal amountToTake;
			// Example with a balance of 30 and a request of 50: TakeAvailableFormSpStock takes 30;
			// any other policy asks for 50 and leaves the limit to the terminator below.
			if (@from.Amount >= 0)
			{
				amountToTake = policy == MoneyNotEnoughPolitics.TakeAvailableFormSpStock
								   ? Math.Min(amount, @from.Amount) // Списать все что есть
								   : amount; // Иначе будет отсечено в терминаторе ниже
			}
			else
			{
				// A stock already negative gives nothing under TakeAvailableFormSpStock; other
				// policies still ask for the full amount.
				amountToTake = policy == MoneyNotEnoughPolitics.TakeAvailableFormSpStock
								   ? 0
								   : amount; // Сначала попробуем уйти в минус, если терминатор не выдаст, списание не произойдет
			}

			// Терминатор: деньги клиента (с учётом стека и овердрафта) не уходят в минус, кроме политик, которые это
			// разрешают; «списать всё» снимает, что есть, остальные отказывают. На точке проката нехватку при закрытии
			// заказа просят у кассира (CalcCashierCall), здесь она не отсекается.
			if (isFromClient && amountToTake != 0 && !(servicePoint is ProcatService) && !AllowsShortage(policy))
			{
				try
				{
					MoneyEnoughTerminator.AssertStockEnough(@from, overdraft, amountToTake, 0, true, ts, false, null);
				}
				catch (NotEnoughMoneyException ex)
				{
					if (policy != MoneyNotEnoughPolitics.TakeAll && policy != MoneyNotEnoughPolitics.NoMore && policy != MoneyNotEnoughPolitics.Affordable)
						throw;
					amountToTake = Math.Max(ex.MoneyActual, 0);
				}
			}

			TransactionController.AddToStack(
				ts, servicePoint, TransactionType.DoubleSided, @from, dest, amountToTake, operationTime, isOffline, true,
                ps, pc);

			return new MoneyMoveResult
				{
					FoundClientStock = anotherStocks.FoundClientStock,
					FoundSpStock = anotherStocks.FoundSpStock, 
					MoneyAmountToTake = amountToTake, 
					StockForTakeMoney = @from,
					StockForGiveMoney = dest
				};
		}

		/// <summary>
		/// Политики, при которых нехватка денег не отсекается: платить в любом случае, в долг, или уже проверенные выше.
		/// </summary>
		private static bool AllowsShortage(MoneyNotEnoughPolitics policy)
		{
			return policy == MoneyNotEnoughPolitics.Ignore || policy == MoneyNotEnoughPolitics.Enable
				|| policy == MoneyNotEnoughPolitics.AddRetail || policy == MoneyNotEnoughPolitics.TakeAvailableFormSpStock
				|| policy == MoneyNotEnoughPolitics.TakeAvailableFormSpStockWithEnoughException;
		}
	}
}
