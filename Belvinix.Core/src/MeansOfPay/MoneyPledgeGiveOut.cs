/*
 * Takes a money pledge from a client for a target stock. GetPledge checks its inputs and finds or
 * creates the client's pledge stock in the currency of the organisation money. It then creates a
 * new detail tying that pledge to the target stock and queues two double-sided transactions:
 * client money to organisation money, then organisation money into the client's pledge. The pledge
 * and the new detail are returned through out parameters.
 */
using System;
using Belvinix.Common;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.MeansOfPay
{
	public class MoneyPledgeGiveOut
	{
		public static void GetPledge(ServicePoint sp, MoneyBase orgMoney, AccountStock targetStock, DateTime operationTime, decimal pledgeAmount, SuperAccount client, TransactionStack transactionStack, PriceStack priceStack, PriceContext priceContext, out MoneyPledge clientPledge, out MoneyPledgeDetail detail)
		{
			if (orgMoney == null)
			    throw new System.InvalidOperationException("Не указаны деньги организации");
			if (client == null)
			    throw new System.InvalidOperationException("Не указан клиент");
			// Zero is accepted; only a negative amount throws.
			if (pledgeAmount < 0)
			    throw new System.InvalidOperationException("Размер залога указан неверно");
			if(targetStock ==  null)
				throw new System.InvalidOperationException("Не указан целевой сток");

			// The pledge is looked up by currency among the client's account stocks, and when none
			// is found a new one is created and owned by the client.
			clientPledge = MoneyPledge.Find(client.AccountStocks, orgMoney.Currency);
			if (clientPledge == null)
			{
			    clientPledge = Stock.CreateInstance<MoneyPledge>();
			    clientPledge.Currency = orgMoney.Currency;
			    clientPledge.Owner = client;
			}

			detail = clientPledge.FindOpenDetail(targetStock.Id);
			// An open detail for the same target throws only when the target is linked. Otherwise
			// the found detail is dropped and a new one is created, so an unlinked target can hold
			// several open details.
			if (detail != null && LinkedAttribute.IsLinked(targetStock))
			    throw new System.InvalidOperationException("Повторная попытка выдачи залога");

			detail = Stock.CreateInstance<MoneyPledgeDetail>();
			detail.Target = targetStock;
			detail.GiveOutTime = operationTime;
			detail.ReturnTime = null;
			detail.Amount = 0m;
			detail.Owner = clientPledge;
			
			// The detail starts at zero and gains pledgeAmount, so a pledge of 500 leaves the
			// detail at 500.
			detail.Amount += pledgeAmount;

		    // Organisation money is credited and then debited by the same amount, for example 500
		    // in and 500 out, so it ends unchanged and the net effect is client money into the
		    // pledge.
		    TransactionController.AddToStack(transactionStack, sp, TransactionType.DoubleSided, client.Money, orgMoney , pledgeAmount, operationTime, false, true, priceStack, priceContext);
	        TransactionController.AddToStack(transactionStack, sp, TransactionType.DoubleSided, orgMoney, clientPledge, pledgeAmount, operationTime, false, true, priceStack, priceContext);
		}
	}
}
