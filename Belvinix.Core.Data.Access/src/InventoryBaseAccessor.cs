/*
 * Queries inventory items and groups by code, owner, category, order or client. It then loads
 * their related data through MakeUploads and, on several paths, attaches each item's owning
 * SuperAccount. Public overloads without a DbManager pass through Exec or ExecVoid to the
 * overloads that take one. A single static SuperAccountAccessor, shared by every instance, loads
 * the owners. Insert and Update reject items without a code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;

namespace Belvinix.Core.Data.Access
{
	public abstract class InventoryBaseAccessor : AccountStockAccessorBase<InventoryBase, CategoriedStockWithCode, InventoryBaseAccessor>
	{
		/// <summary>
		/// Shared by all instances. The upload paths use it to reload an item's owner by Owner.Id.
		/// </summary>
		private static readonly SuperAccountAccessor _saAcc = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance();
		[SqlQuery(@"SELECT i.* FROM Inventory i
							INNER JOIN OrderDetail od ON od.InventoryId   = i.AccountStockId
							WHERE od.OrderId = @orderId")]
		// ReSharper disable once UnusedParameter.Local
        protected abstract List<InventoryBase> SelectForOrderInternal(DbManager db, int orderId);
		public List<InventoryBase> SelectByCode(string code, int ownerId, params StockName[] names)
		{
			return this.Exec(SelectByCode, code, ownerId, names);
		}
		/// <summary>
		/// The stock types searched when SelectByCode is called with no names or an empty array.
		/// </summary>
		private static readonly StockName[] _defaultInventories = new[] { StockName.Inventory, StockName.InventoryGroup };

		// Выполняет выборку массива по коду
		// При наличии одного или нескольких объектов в результате, толкает upload
		// Возвращает результат выборки с возможными объектами-свойствами после upload
		public List<InventoryBase> SelectByCode(DbManager db, string code, int ownerId, params StockName[] names)
		{
			var list = SelectByCodeInternal(db, code, ownerId, names);
			// A null result becomes an empty list, and an empty list is returned without any
			// upload.
			return ProcessSelectByCode(db, list);
		}
		private List<InventoryBase> ProcessSelectByCode(DbManager db, List<InventoryBase> i)
		{
			if (i == null)
			{
				return new List<InventoryBase>();
			}
			if (i.Count == 0)
			{
				return i;
			}

			UploadInventoryList(db, i);
			return i;
		}
		// Толкает список номенклатуры в части SuperAccount
		public void UploadInventoryList(DbManager db, List<InventoryBase> i)
		{
			// MakeUploads runs on every item first. A single item then takes the stricter owner
			// path, which checks IsOperatable and accepts changes; two or more items take the
			// cached path below.
			MakeUploads(db, i);
			if (i.Count == 1)
			{
				var inv = i[0];
				UploadInventorySa(db, inv);
				return;
			}

			// Caches one owner per id. For example, items with owners 5, 5 and 7 cause only two
			// PlainSelectByKey calls, and the two items of owner 5 share one instance.
			var sAcc = new Dictionary<int, SuperAccount>();
			var mapping = new InitContext
			{
				MappingSchema = db.MappingSchema
			};
			foreach (var inv in i)
			{
				SuperAccount acc;
				if (!sAcc.TryGetValue(inv.Owner.Id, out acc))
				{
					acc = _saAcc.PlainSelectByKey(db, inv.Owner.Id);
					sAcc[acc.Id] = acc;
					// BeginMapping is called once per loaded account with the shared context. Each
					// one is closed by EndMapping only after every item has been attached.
					acc.BeginMapping(mapping);
				}
				// Drops the item from the account's AccountStocks before making that account its
				// Owner. Unlike the single-item path, there is no IsOperatable check and no
				// AcceptChanges here.
				acc.AccountStocks.Remove(inv);
				inv.Owner = acc;
			}
			foreach (var sa in sAcc.Values)
			{
				sa.EndMapping(mapping);
			}
		}
		// Толкает SuperAccount инвентаризации, если это возможно
		// +переопределяет Owner как обратную ссылку
		// +accept changes
		private static void UploadInventorySa(DbManager db, InventoryBase inv)
		{
			// A non-operatable owner is left as it is, and no reload or AcceptChanges happens.
			if (!inv.Owner.IsOperatable)
			{
				return;
			}

			var sa = _saAcc.SelectByKey(db, inv.Owner.Id);
			sa.AccountStocks.Remove(inv);
			inv.Owner = sa;
			// Marks the item's current state, including the new Owner, as accepted.
			inv.AcceptChanges();
		}

		// Делает то же самое, что и перегруз для списка, но без параметра db
		public void UploadInventoryList(List<InventoryBase> i)
		{
			this.ExecVoid(UploadInventoryList, i);
		}
		// Выбирает список групп по коду, результат сразу типизирует и проводит upload
		// Дефолтный метод для выборки групп
		public List<InventoryGroup> SelectGroupByCode(DbManager db, string code, int ownerId)
		{
			// OfType drops any selected item whose runtime type is not InventoryGroup.
			return SelectByCode(db, code, ownerId, StockName.InventoryGroup).OfType<InventoryGroup>().ToList();
		}
		// Делает то же самое, что и метод для выборки массива, только без параметра db
		public List<InventoryGroup> SelectGroupByCode(string code, int ownerId)
		{
			return this.Exec(SelectGroupByCode, code, ownerId);
		}
		//Выбор единичных позиций по коду

		public Inventory SelectIndividualByCode(DbManager db, string code, params SuperAccount[] prioritySa)
		{
			// Searches by code across all owners, limited to the Inventory stock type.
			var invList = SelectIndividualByCodeInternal(db, code);
			if (invList == null || invList.Count == 0)
			{
				return null;
			}
			Inventory result = null;
			Inventory last = null;
			foreach (var inv in invList)
			{
				var ii = inv;
				// ReSharper disable once PossibleUnintendedReferenceComparison
				if (ii != null)
				{
					// Takes the first item whose owner matches a non-null priority account;
					// otherwise the last item in the list wins. For example, with owners 3, 8 and
					// 5 and a priority account of Id 8, the second item is chosen; with no match,
					// the item owned by 5 is chosen.
					if (prioritySa.Any(priorSa => priorSa != null && priorSa.Id == ii.Owner.Id))
					{
						result = ii;
						break;
					}
					last = ii;
				}
			}
			result = result ?? last;
			// DoUploadInternal replaces Owner with a freshly loaded account, and UploadInventorySa
			// then checks IsOperatable on that account.
			DoUploadInternal(db, result);
			UploadInventorySa(db, result);
			return result;
		}
		// Делает то же самое, что и перегруз с параметром db, но для выборки объекта в одну строчку
		public Inventory SelectIndividualByCode(string code, params SuperAccount[] prioritySa)
		{
			return this.Exec(SelectIndividualByCode, code, prioritySa);
		}

		// Проводит необходимые циклы upload для различных типов отношений
		// Различные типы отношений совершают циклы в рамках одного кода, так как различные типы типизированы конкретным типом навигационного свойства
		protected override void DoUploadInternal(DbManager db, object obj)
		{
			var inv = obj as InventoryBase;
			if (inv == null)
			{
				// Any object that is not an InventoryBase is rejected.
				throw new ArgumentException(@"Тип: " + obj.GetType().FullName + @"не унаследован от" + typeof(InventoryBase).Name);
			}
			// Loads the owner by id and swaps it in before the base upload runs.
			var sa = _saAcc.PlainSelectByKey(db, inv.Owner.Id);
			inv.Owner = sa;
			base.DoUploadInternal(db, obj);
		}

		// Ограничение на тип для метода
		protected override void DoUploadInternal(DbManager db, System.Collections.IList list, Type type)
		{
			var invBase = typeof(InventoryBase);
			// IsSubclassOf is strict, so passing typeof(InventoryBase) itself also throws.
			if (!type.IsSubclassOf(invBase))
			{
				throw new ArgumentException(@"Тип: " + type.FullName + @"не унаследован от" + invBase.Name);
			}
			base.DoUploadInternal(db, list, type);
		}
		public override List<InventoryBase> SelectAll(DbManager db)
		{
			// Runs extensions and uploads but never replaces Owner, unlike the code-based selects.
			var l = _typableQuery.SelectAll<InventoryBase>(db);
			SelectExtensions(db, l);
			MakeUploads(db, l);
			return l;
		}


		public int GetGroupInventoryCountByCode(string code)
		{
			return this.Exec(GetGroupInventoryCountByCode, code);
		}
		protected static List<Inventory> SelectIndividualByCodeInternal(DbManager db, string code)
		{
			// Counts no owner, so items with the same code from any account are returned.
			return db.GetTable<Inventory>().Where(_ => _.Code == code && _.StockType == StockName.Inventory).ToList();
		}
		protected static List<InventoryBase> SelectByCodeInternal(DbManager db, string code, int ownerId, params StockName[] names)
		{
			// ReSharper disable once AccessToModifiedClosure
			if ((names == null) || names.Length == 0)
			{
				names = _defaultInventories;
			}
			return db
				.GetTable<InventoryBase>()
				.Where(_ => _.Code == code && _.Owner.Id == ownerId && names.Contains(_.StockType))
				.ToList();
		}
		protected int GetGroupInventoryCountByCode(DbManager db, string code)
		{
			// Counts groups with this code across every owner.
			return db
				.GetTable<InventoryGroup>()
				.Where(_ => _.Code == code && _.StockType == StockName.InventoryGroup)
				.Count();
		}
		public int GetClientsInventoryCount(DbManager db)
		{
			// Adds the number of client-owned Inventory rows to the summed Amount of client-owned
			// groups. For example, 4 items plus groups with amounts 2 and 3 give 9.
			var query = db.GetTable<Inventory>()
				.Where(_ => _.Owner.Type == SuperAccountType.Client && _.StockType == StockName.Inventory);
			var group = db.GetTable<InventoryGroup>()
				.Where(_ => _.Owner.Type == SuperAccountType.Client && _.StockType == StockName.InventoryGroup);
			var c = query.Count();
			var sum = group.Sum(_ => _.Amount);
			return (int)(c + sum);
		}
		public int GetClientsInventoryCount()
		{
			return this.Exec(GetClientsInventoryCount);
		}
		public override int Insert(DbManager db, [NotNull] InventoryBase newObj)
		{
			// A null or empty Code throws; a code made only of spaces passes. Update applies the
			// same rule.
			if (string.IsNullOrEmpty(newObj.Code))
			{
				throw new ArgumentException(CommonResources.InvenoryNoCode);
			}
			return base.Insert(db, newObj);
		}
		public override int Update(DbManager db, [NotNull] InventoryBase obj)
		{
			if (string.IsNullOrEmpty(obj.Code))
			{
				throw new ArgumentException(CommonResources.InvenoryNoCode);
			}
			return base.Update(db, obj);
		}
		public List<InventoryBase> SelectForOrder(DbManager db, int orderId)
		{
			var l = SelectForOrderInternal(db, orderId);
			MakeUploads(db, l);
			return l;
		}
		public List<InventoryBase> SelectForClientOrders(DbManager db, int clientId)
		{
			// Collects the inventory ids from all of the client's order details. Distinct below
			// removes repeats when several details point at one item.
			var detSel = OrderAccessor.DetailAccessor.DetailsByClientQuery(db, clientId)
				.Select(_ => new { InvId = _.InventoryId });
			var query = from inv in db.GetTable<InventoryBase>()
						join p in detSel
						on inv.Id equals p.InvId
						select inv;
			var l = query.Distinct().ToList();
			MakeUploads(db, l);
			return l;
		}
		public List<InventoryBase> SelectAll<TInventory>(DbManager db, SuperAccount sa)
			where TInventory : InventoryBase
		{
			// Maps the generic type to a single StockName, so only rows of exactly that stock type
			// are returned, with no uploads.
			var sn = MapDictionary.GetStockName(typeof(TInventory));
			return db.GetTable<InventoryBase>()
				.Where(i => (i.StockType == sn) && (i.Owner.Id == sa.Id))
				.ToList();
		}
		public List<InventoryBase> SelectByCategory<TInventory>(int ownerId, int procatCategoryId)
		{
			return this.Exec(SelectByCategory<TInventory>, ownerId, procatCategoryId);
		}
		public List<InventoryBase> SelectByCategory<TInventory>(DbManager db, int ownerId, int procatCategoryId)
        {
            // Same stock type and owner filter as SelectAll, narrowed to one category; TInventory
            // has no constraint here.
            var sn = MapDictionary.GetStockName(typeof(TInventory));
            return db.GetTable<InventoryBase>().Where(i => (i.StockType == sn) && (i.Owner.Id == ownerId) && (i.StockCategory.Id == procatCategoryId)).ToList();
        }
		public List<InventoryBase> SelectAll<TInventory>(SuperAccount sa)
			where TInventory : InventoryBase
		{
			return this.Exec(SelectAll<TInventory>, sa);
		}
	}
}
