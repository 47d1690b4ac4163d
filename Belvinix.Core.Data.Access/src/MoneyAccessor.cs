/*
 * Defines the money accessors and the pledge accessor, which writes and loads a pledge together
 * with its detail rows. Writes check first that the detail amounts add up to the pledge amount.
 * The pledge row is then written, and afterwards the new or changed details are written through
 * one shared detail accessor. Deletion reverses that order, detail rows first. Loading fetches the
 * details by owner id and attaches them inside a BeginMapping/EndMapping bracket before the base
 * loading runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model;
using BLToolkit.Reflection;
using BLToolkit.DataAccess;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// A is the concrete accessor itself, which the generic base uses to refer to its own type. T
	/// must be a MoneyBase subtype.
	/// </summary>
	public abstract class MoneyAccessorBase<T, P, A> :
		AccountStockAccessorBase<T, P, A>
		where T : P
		where P : MoneyBase
		where A : MoneyAccessorBase<T, P, A>
	{
	}

	public abstract class MoneyAccessor : MoneyAccessorBase<Money, MoneyBase, MoneyAccessor>
	{
		
	}
	
	#region MoneyPledgeAccessor

	public abstract class MoneyPledgeAccessor :
		AccountStockAccessorBase<MoneyPledge, AccountStock, MoneyPledgeAccessor>
	{
		public abstract class DetailAccessor : StockDataAccess<MoneyPledgeDetail, DetailAccessor>
		{
			/// <summary>
			/// Loads every detail whose owner id equals hostId; ToList runs the query on db at
			/// once.
			/// </summary>
			public List<MoneyPledgeDetail> SelectDetailsForOrder(DbManager db, int hostId)
			{
				return db.GetTable<MoneyPledgeDetail>()
					.Where(t => t.Owner.Id == hostId)
					.ToList();
			}
		}

		/// <summary>
		/// One instance, not bound to any DbManager, is shared by all calls; each call passes its
		/// own db.
		/// </summary>
		private static readonly DetailAccessor _moneyPledgeDetailAccessor =
			DataAccessor<MoneyPledgeDetail, DetailAccessor>.CreateInstance();

		private static void AssertAmounts(MoneyPledge stock)
		{
			if (stock == null)
			{
				throw new ArgumentNullException("stock");
			}
			// Any mismatch, for example details totalling 90 against an Amount of 100, aborts
			// before anything is written.
			if (stock.GetDetailsTotalAmount() != stock.Amount)
			{
				throw new InvalidOperationException("Попытка записи объекта в неверном состоянии");
			}
		}

		protected override int InsertInternal(DbManager db, MoneyPledge newObj)
		{
			AssertAmounts(newObj);
			// The pledge row goes in before its details, so the detail rows are written after
			// their owner exists.
			int insert = base.InsertInternal(db, newObj);
			ProcessDetails(db, newObj);
			return insert;
		}

		protected override int UpdateInternal(DbManager db, MoneyPledge obj)
		{
			AssertAmounts(obj);
			int update = base.UpdateInternal(db, obj);
			ProcessDetails(db, obj);
			return update;
		}

		protected override int DeleteInternal(DbManager db, MoneyPledge obj)
		{
			// Detail rows are removed before the pledge row, the reverse of the insert order.
			DeleteDetails(db, obj);
			return base.DeleteInternal(db, obj);
		}

		private static void DeleteDetails(DbManager db, MoneyPledge stock)
		{
			var accessor = _moneyPledgeDetailAccessor;
			foreach (MoneyPledgeDetail detail in stock.Details)
			{
				accessor.Delete(db, detail);
			}
		}
		
		private static void ProcessDetails(DbManager db, MoneyPledge stock)
		{
			var accessor = _moneyPledgeDetailAccessor;
			
			// Items held in NewItems are inserted first. The loop below then inserts dirty
			// uncommitted items and updates dirty committed ones.
			foreach (MoneyPledgeDetail item in stock.Details.NewItems)
			{
				accessor.Insert(db, item);
			}
			
			foreach (MoneyPledgeDetail item in stock.Details)
			{
				if (item.IsDirty)
				{
					if (item.IsNotCommitted)
					{
						accessor.Insert(db, item);
					} else
					{
						accessor.Update(db, item);
					}
				}
			}
			
			// Resets change tracking, so a later save does not write the same details again.
			stock.Details.AcceptChanges();
		}

		protected override void DoUploadInternal(DbManager db, IList list, Type type)
		{
			var accessor = _moneyPledgeDetailAccessor;
			var initContext = new InitContext
                              {
                                  MappingSchema = db.MappingSchema
                              };
			foreach (MoneyPledge obj in list)
			{
				obj.BeginMapping(initContext);
				
				// Assigning Owner attaches each loaded detail to the pledge. AcceptChanges then
				// marks them as unchanged, so a following save treats them as stored rather than
				// new.
				accessor.SelectDetailsForOrder(db, obj.Id).ForEach(delegate(MoneyPledgeDetail d) { d.Owner = obj; });
				obj.Details.AcceptChanges();
				
				obj.EndMapping(initContext);
			}
			
			base.DoUploadInternal(db, list, type);
		}

		protected override void DoUploadInternal(DbManager db, object obj)
		{
			var accessor = _moneyPledgeDetailAccessor;
			var pledge = (MoneyPledge) obj;
			var initContext = new InitContext();
			initContext.MappingSchema = db.MappingSchema;
			// The single-object path fetches details before BeginMapping, while the list path
			// fetches them inside the bracket.
			List<MoneyPledgeDetail> details = accessor.SelectDetailsForOrder(db, pledge.Id);
			pledge.BeginMapping(initContext);
			
			details.ForEach(delegate(MoneyPledgeDetail d) { d.Owner = pledge; });
			pledge.Details.AcceptChanges();
			
			pledge.EndMapping(initContext);
			
			base.DoUploadInternal(db, obj);
		}

		///<summary>
		/// Транзакционное обновление записи таблицы
		/// </summary>
		public override int TransactionUpdate(DbManager db, MoneyPledge stock, decimal delta)
		{
			// The delta argument is ignored; this performs the same checked update as
			// UpdateInternal.
			return UpdateInternal(db, stock);
		}
	}
	#endregion
}
