/*
 * Returns a client's open money pledge for a target stock. GetPledge finds the open detail by
 * currency and target, stamps its return time, and queues a transfer of the detail amount from the
 * pledge back to organisation money. SetOutput derives that amount and builds a fixed-amount price
 * context and price stack from it. When no detail is found the pledge and detail outputs are null
 * and the amount is 0.
 */
using System;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Transaction;
using BLToolkit.Reflection;

namespace Belvinix.Core.MeansOfPay
{
	public class MoneyPledgeReturn
	{
		public static void GetPledge(TransactionStack ts, ServicePoint sp,
			MoneyBase orgMoney, AccountStock targetStock,
			SuperAccount client,
			DateTime operationTime, bool isOffline, bool needOmChange,
			out PriceStack priceStack, out PriceContext priceContext, out MoneyPledge clientMoneyPledge, 
			out MoneyPledgeDetail clientPledgeDetail, out decimal amount)
		{
			if (orgMoney == null)
			    throw new System.InvalidOperationException("Не указаны деньги организации");
			if (client == null)
			    throw new System.InvalidOperationException("Не указан клиент");

			var pledgeDetail = MoneyPledge.FindOpenDetail(client.AccountStocks, orgMoney.Currency, targetStock);

			if (pledgeDetail == null)
			{
			    clientMoneyPledge = null;
			    clientPledgeDetail = null;
			    SetOutput(clientPledgeDetail, out amount, out priceContext, out priceStack);
			    return;
			}
			var found = pledgeDetail.Owner;
			// Change notifications are switched off only around the ReturnTime assignment and
			// switched back on right after.
			pledgeDetail.NotifyChanges = false;
			pledgeDetail.ReturnTime = operationTime;
			pledgeDetail.NotifyChanges = true;
			clientMoneyPledge = found;
			clientPledgeDetail = pledgeDetail;
			SetOutput(clientPledgeDetail, out amount, out priceContext, out priceStack);

			// The transfer is queued only when the detail has an owner pledge, and it runs from
			// the pledge to organisation money with offline false.
			if (found != null)
			    TransactionController.AddToStack(ts, sp, TransactionType.DoubleSided, found, orgMoney, amount, operationTime, false, true, priceStack, priceContext);
		}
		private static void SetOutput(MoneyPledgeDetail detail, out decimal amount, out PriceContext priceContext, out PriceStack priceStack)
		{
			// A null detail gives zero; a detail of 300 gives a context with FixedAmount 300 and a
			// stack created from true and 300.
			amount = detail == null ? 0m : detail.Amount;

			priceContext = TypeAccessor.CreateInstance<PriceContext>();
			priceContext.FixedAmount = amount;
			priceStack = PriceStack.CreateInstance(true, amount);
		}
	}
}
