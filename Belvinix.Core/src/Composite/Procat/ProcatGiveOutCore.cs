/*
 * Issues a rental inventory item to a client. GiveOut resolves the service point's rental category
 * stock and runs Validate. It then opens a master transaction on the shared TransactionStack,
 * records the category activity and prepares the inventory move. Finally it takes a money pledge
 * when the category requires prepayment. Validate rejects missing inputs and mismatched ownership
 * or rights. For paid issues it also checks that a tariff exists for the client's active abonement
 * types or money currencies over the expected rental time. Validation failures surface as
 * exceptions before the transaction is started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Data.Access.Misc;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Goods;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using System.Data;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Category = Belvinix.Core.Data.Model.Accounting.Category;
using Belvinix.Core.Controllers;

namespace Belvinix.Core.Composite.Procat
{
	public class ProcatGiveOutCore
	{
		/// <summary>
		/// Returns null when no service point is given. Otherwise it returns the first
		/// ProcatCategoryStock among the point's account stocks that matches the inventory's rental
		/// category, as found by GetFirstStockByCategory.
		/// </summary>
		private static ProcatCategoryStock DetermineProcatCategoryStock(ServicePoint procatSp, InventoryBase inventory)
		{
			if(procatSp == null)
				return null;

			var inventoryCategory = inventory.ProcatCategory;
			var category = inventoryCategory.GetFirstStockByCategory<ProcatCategoryStock>(procatSp.AccountStocks);

			return category;
		}

		/// <summary>
		/// The pledge end is the operation time plus the category's ExpectedTimeInZone, so 10:00
		/// with a 90-minute expected time gives 11:30. Without inventory the end equals the
		/// operation time.
		/// </summary>
		private static DateTime CalcPledgeTimeEnd(InventoryBase inv, DateTime optime)
		{
			if(inv == null)
				return optime;

			var invCategory = inv.ProcatCategory;
			AssertInvCategoryLoadState(invCategory);
			var ret = optime + invCategory.ExpectedTimeInZone;
			return ret;
		}

		/// <summary>
		/// Guards reads of category settings: a category whose LoadState is NotLoaded throws
		/// StockNotLoadedException instead of yielding unloaded values.
		/// </summary>
		private static void AssertInvCategoryLoadState(ProcatCategory category)
		{
			if(category.LoadState == StockLoadState.NotLoaded)
				throw new StockNotLoadedException(category, "Категория инвентаря не загружена");
		}

		/// <summary>
		/// Null and default checks come first so the later checks can dereference inventory, client
		/// and service point. The service point must allow money, and the inventory must belong to
		/// a committed organization that is the service point's own. The point must also hold a
		/// ProcatCategoryStock for the inventory's category.
		/// </summary>
		private static void Validate(TransactionStack ts, ServicePoint sp, SuperAccount client, InventoryBase inventory, DateTime operationTime, bool isFree)
		{
			if(operationTime == default(DateTime))
				throw new ValidationNullPropException("OperationTime");

			if(inventory == null)
				throw new ValidationNullPropException("Inventory");
			if(ts == null)
				throw new ValidationNullPropException("TransactionStack");
			if(client == null)
				throw new ValidationNullPropException("ClientSA");
			if(sp == null)
				throw new ValidationNullPropException("ProcatSP");

			if(client.IsCommitted == false)
				throw new ValidationException("ClientSA has wrong Id");
			if(!client.IsOperatable)
				throw new ValidationException("Невозможны операции с организациями!");
			if(sp.Money == null)
				throw new ValidationException("Не разрешены денежные операции на данной точке проката!");

			var inventorySa = inventory.Owner;
			if(inventorySa == null)
				throw new ValidationException("Инвентарь не принадлежит ни одной организации!");
			if(inventorySa.IsCommitted == false)
				throw new ValidationException(" SA of inventory has wrong ID");
			if(sp.SuperAccount.Id != inventorySa.Id)
				throw new ValidationException("Инвентарь принадлежит другой организации и не может быть выдан!");

			var curRightCategories = sp.FindAll<ProcatCategoryStock>();

			var hasRight = curRightCategories.Any(curRight => curRight.ProcatCategory.Id == inventory.ProcatCategory.Id);
			if(!hasRight)
				throw new ValidationException(string.Format("Оператор '{0}' не имеет права выдавать инвентарь типа '{1}'", sp.Name, inventory.ProcatCategory.Name));

			// Free issues skip the payment check. Otherwise the window runs from operationTime for
			// ExpectedTimeMinutes (10:00 with 45 gives 10:45), and abonements are tentatively
			// activated for that window.
			if(!isFree)
			{
				var end = operationTime.AddMinutes(inventory.ProcatCategory.ExpectedTimeMinutes);
				var newCam = AbonementController.TryActivateAbonements(client, operationTime, end);
				try
				{
					var aboms = AbonementController.GetActiveAbonements(client, operationTime, end);
					var sAboms = aboms.Select(a => a.AbonementType.Id);
					var actualMoney = client.FindAll<Data.Model.MoneyStocks.Money>().Select(a => a.Currency.Id).ToList();
					// Abonement type ids and money currency ids go into one list because a
					// tariff's PayRight may be either. The first check passes if any of them has a
					// tariff for the inventory's good.
					var lst = new List<int>();
					lst.AddRange(sAboms);
					lst.AddRange(actualMoney);

					CheckTariffExists(lst, inventory);

					DateTime abomsPaymentDate;

					Dictionary<Data.Model.Abonements.Abonement, decimal> subtracts;
					Data.Model.Abonements.Abonement abm;

					decimal attendantAmount;
					decimal visitDuration;
					TimingScheduleTime? abonementPayedEnd;
					// Only abm is used from this call. When no abonement covers the rental, a
					// tariff must exist for a money currency alone.
					AbonementController.ProcessAbonements(client, inventory.ProcatCategory, operationTime, end, operationTime, out abomsPaymentDate, out subtracts, out abm, out attendantAmount, out visitDuration, out abonementPayedEnd);

					if(abm == null)
						CheckTariffExists(actualMoney, inventory);
				}
				finally
				{
					// Placed in finally so the activation made for the check is undone whether the
					// checks pass or throw.
					AbonementController.UndoActivateAbonements(newCam);
				}
			}
		}

		/// <summary>
		/// Queries BaseTariff rows whose Good is the inventory's stock category and whose PayRight
		/// id is in ids. FirstOrDefault on the selected ids gives 0 when none match, which counts
		/// as no tariff.
		/// </summary>
		private static void CheckTariffExists(List<int> ids, InventoryBase inventory)
		{
			using (var tr = new DbManager())
			{
				var tariffs =  from _ in tr.GetTable<BaseTariff>() where _.Good.Id == inventory.StockCategory.Id &&  ids.Contains(_.PayRight.Id) select _.Id;
				var tariff = tariffs.FirstOrDefault();
				if (tariff == 0)
					throw new ValidationException(string.Format("{0} - нет тарифа, либо недостаточно средств для оплаты {1} минут", inventory.ProcatCategory.Name, inventory.ProcatCategory.ExpectedTimeMinutes));
			}
		}

		/// <summary>
		/// A pledge is taken only when the category requires prepayment and the issue is not free.
		/// </summary>
		private static bool IsNeedTakePledge(InventoryBase inv, bool isFree)
		{
			var invCategory = inv.ProcatCategory;
			AssertInvCategoryLoadState(invCategory);
			var ret = invCategory.IsPrepayRequired && !isFree;
			return ret;
		}

		/// <summary>
		/// Prices the rental from operationTime to dateTimeEnd through TimeTariffActivity.Calculate
		/// with a zero duration and looks up the discount of discountOwnerSafe. It then passes the
		/// price, stack and context to MoneyPledgeGiveOut.GetPledge on the shared TransactionStack.
		/// </summary>
		private static void TakePledge(TransactionStack ts, ServicePoint servicePoint, SuperAccount client, ProcatCategory category, DateTime operationTime, DateTime dateTimeEnd, SuperAccount discountOwnerSafe, Belvinix.Core.Data.Model.MoneyStocks.Money orgMoney, InventoryBase targetStock)
		{
			var zeroDuration = new TimeSpan(0, 0, 0);
			PriceStack raStack;
			PriceContext raPriceContext;

			TimeTariffActivity.Calculate(client, category, null, operationTime, dateTimeEnd, zeroDuration, out raPriceContext, out raStack, operationTime, null, true, null, null);

			Discount discount;
			DiscountType discountType;
			FindClientDiscountActivity.Find(discountOwnerSafe, out discount, out discountType);


			var discountResult = DiscountClientDecideActivity.DecideClientDiscount(null, discount, servicePoint, client, true, raPriceContext, raStack, CheckRightParam.NoCheck, 0);

			// A null price stack yields a zero pledge amount.
			var price = raStack == null ? 0 : raStack.Amount;

			MoneyPledge moneyPledge;
			MoneyPledgeDetail moneyPledgeDetail;
			MoneyPledgeGiveOut.GetPledge(servicePoint, orgMoney, targetStock, operationTime, price, client, ts, raStack, raPriceContext, out moneyPledge, out moneyPledgeDetail);
		}

		public static InventoryBase GiveOut(TransactionStack ts, ServicePoint sp, SuperAccount client, InventoryBase inventory, DateTime opTime, bool isFree, Geography geography, SuperAccount discountOwner)
		{
			var categoryStock = DetermineProcatCategoryStock(sp, inventory);
			// When no separate discount owner is given, the client's own discount is used.
			var discountOwnerSafe = discountOwner ?? client;
			// Validate runs before StartMasterTransaction, so a rejected issue records nothing on
			// ts.
			Validate(ts, sp, client, inventory, opTime, isFree);

			TransactionController.StartMasterTransaction(ts, sp, sp.SuperAccount, client, geography, opTime, false, null, null);
			// Records the category stock activity with a zero amount before the inventory is
			// moved.
			ProcatCategoryStockActivity.Execute(sp, 0, ts, categoryStock, client, null);
			// Prepares one unit of the inventory for moving to the client. The returned item is
			// what the pledge attaches to and what GiveOut returns.
			var movedInventory = InventoryController.PrepareInventoryMove(ts, sp, inventory, client, 1, opTime);

			if(IsNeedTakePledge(inventory, isFree))
			{
				var pledgeEnd = CalcPledgeTimeEnd(inventory, opTime);
				TakePledge(ts, sp, client, inventory.ProcatCategory, opTime, pledgeEnd, discountOwnerSafe, sp.Money, movedInventory);
			}
			return movedInventory;
		}
	}
}
