using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Класс-аксессор объекта LookupInterface
	/// </summary>
	public abstract partial class LookupInterfaceAccessor : DataAccess<LookupInterface, LookupInterfaceAccessor>
	{
		/// <summary>
		/// Выборка LookupInterface по идентификационному номеру биллинговой учетной записи
		/// и типу
		/// </summary>
		/// <param name="id">Идентификационный номер биллинговой учетной записи</param>
		/// <param name="name">Тип выбираемого объекта</param>
		/// <returns>Выбранный объект</returns>
		public LookupInterface SelectByStockIdAndType(int id, StockName name)
		{
			return this.Exec(SelectByStockIdAndType, id, name);
		}

		/// <summary>
		/// Выборка LookupInterface по идентификационному номеру биллинговой учетной записи
		/// и типу
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="id">Идентификационный номер биллинговой учетной записи</param>
		/// <param name="name">Тип выбираемого объекта</param>
		/// <returns>Выбранный объект</returns>
		public LookupInterface SelectByStockIdAndType(DbManager db, int id, StockName name)
		{
			return db.GetTable<LookupInterface>().Where(_ => _.Stock.Id == id && _.LookupType == name).FirstOrDefault();
		}

		/// <summary>
		/// Выборка объектов типа LookupInterface по типу
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="names">Типы выбираемых объектов</param>
		/// <returns>Возвращает объекты, сгруппированные по типу</returns>
		static protected IEnumerable<KeyValuePair<StockName, IEnumerable<LookupInterface>>> SelectAllByType(DbManager db, params StockName[] names)
		{
			// A null or empty names array selects entries of every type.
			var query = names == null || names.Length == 0 ? (from itf in db.GetTable<LookupInterface>() select itf) : (from itf in db.GetTable<LookupInterface>() where names.Contains(itf.LookupType) select itf);
			// Grouping runs in memory after the query, so all matching rows are read first.
			return query.AsEnumerable().GroupBy((LookupInterface l) => l.LookupType).Select((val) =>
					{
						return new KeyValuePair<StockName, IEnumerable<LookupInterface>>(val.Key, val.AsEnumerable());
					});
		}
		/// <summary>
		/// Выборка объекта LookupInterface по идентификационному номеру
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="id">Идентификационный номер выбираемого объекта</param>
		/// <returns>Выбранный объект</returns>
		public override LookupInterface SelectByKey(DbManager db, int id)
		{
			var itf = Query.SelectByKey(db, id);
			if (itf == null)
				return null;

			// Folders have no record behind them and are returned as they are. A non-folder whose
			// record cannot be loaded or is not a Stock gives null, even though its entry row
			// exists.
			if (!itf.IsFolder)
			{
				var innerStock = GetInnerStock(db, itf);
				if (innerStock == null)
					return null;

				itf.Stock = innerStock;
				itf.AcceptChanges();
			}
			return itf;
		}

		private static Stock GetInnerStock(DbManager db, LookupInterface itf)
		{
			if (itf == null)
				throw new ArgumentNullException("itf");

			if (itf.IsFolder)
				return null;

			object innerStockObj = null;
			var stockType = MapDictionary.BltObjectType(itf.LookupType);
			if (stockType == null)
				return null;

			var accessor = MapDictionary.GetAccessorFor(stockType);
			// The registered accessor does the read when there is one. Otherwise a generic query
			// reads by key through the given db.
			if (accessor != null)
				innerStockObj = accessor.SimpleSelectByKey(itf.Stock.Id);
			else
				innerStockObj = new SqlQuery(db).SelectByKey(stockType, itf.Stock.Id);

			if (innerStockObj == null || !(innerStockObj is Stock))
				return null;

			return (Stock) innerStockObj;
		}

		private static List<LookupInterface> LoadInnerStocks(DbManager db, IEnumerable<LookupInterface> list, StockName name)
		{
			return LoadInnerStocks(db, list, GetStocks, name);
		}

		/// <summary>
		/// Загружает коллекцию LookupInterface и аккаунты для неё.
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="list">Список объектов LookupInterface для обработки</param>
		/// <param name="getStocks">Делегат для выборки элементов типа name из λ</param>
		/// <param name="name">Тип</param>
		public static List<LookupInterface> LoadInnerStocks(DbManager db, IEnumerable<LookupInterface> list, Func<DbManager, StockName, System.Collections.IList> getStocks, StockName name)
		{
			// If getStocks returns an empty list, only the folders are kept. With a non-empty
			// list, an entry is kept only when its record id is in that list, so entries pointing
			// at missing records are dropped quietly.
			System.Collections.IList stocks = getStocks(db, name);
			// Capacity is the record count plus a fifth, leaving room for folders. For example,
			// 100 records give a capacity of 120.
			var res = new List<LookupInterface>(stocks.Count + stocks.Count / 5);
			if (stocks.Count != 0)
			{
				var stocksD = new Dictionary<int, Stock>(stocks.Count);
				foreach (Stock o in stocks)
					stocksD.Add(o.Id, o);
				foreach (LookupInterface itf in list)
				{
					if (!itf.IsFolder)
					{
						Stock val;
						// The entry's Stock is replaced by the loaded record. AcceptChanges
						// afterwards keeps this swap from counting as a pending edit.
						if (stocksD.TryGetValue(itf.Stock.Id, out val))
						{
							itf.Stock = val;
							itf.AcceptChanges();
							res.Add(itf);
						}
					}
					else
						res.Add(itf);
				}
			}
			else
				return list.Where(a => a.IsFolder).ToList();
			return res;
		}

		private static System.Collections.IList GetStocks(DbManager db, StockName name)
		{
			var acc = MapDictionary.GetAccessorFor(name);
			System.Collections.IList items;
			if (acc != null)
				items = acc.SelectLookup(db);
			else
			{
				var resultType = MapDictionary.BltObjectType(name);
				items = new SqlQuery().SelectAll(db, resultType);
			}
			return items;
		}

		public override int SimpleInsert(DbManager db, object newObj)
		{
			return GlobalIdQuery.Insert(db, newObj);
		}

		/// <summary>
		/// Выборка всех объектов типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <returns>Коллекция выбранных объектов</returns>
		public override List<LookupInterface> SelectAll(DbManager db)
		{
			return SelectAllInternal(db);
		}

		/// <summary>
		/// Выборка по типам объектов типа LookupInterface
		/// </summary>
		/// <param name="repair">Выполнить проверку данных</param>
		/// <param name="names">Типы выбираемых объектов</param>
		/// <returns>Коллекция выбранных объектов</returns>
		public List<LookupInterface> SelectAll(bool repair, params StockName[] names)
		{
			return this.Exec(SelectAll, repair, names);
		}

		/// <summary>
		/// Выборка по типам объектов типа LookupInterface
		/// </summary>
		/// <param name="names">Типы выбираемых объектов</param>
		/// <returns>Коллекция выбранных объектов</returns>
		public List<LookupInterface> SelectAll(params StockName[] names)
		{
			return this.Exec(SelectAll,true, names);
		}

		/// <summary>
		/// Выборка по типам объектов типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="names">Типы выбираемых объектов</param>
		/// <returns>Коллекция выбранных объектов</returns>
		public List<LookupInterface> SelectAll(DbManager db, params StockName[] names)
		{
			return SelectAll(db, true, names);
		}

		/// <summary>
		/// Выборка по типам объектов типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="repair">Выполнить проверку данных</param>
		/// <param name="names">Типы выбираемых объектов</param>
		/// <returns>Коллекция выбранных объектов</returns>
		public virtual List<LookupInterface> SelectAll(DbManager db, bool repair, params StockName[] names)
		{
			// The repair flag is not used here. Derived classes may override this method to act on
			// it.
			return SelectAllInternal(db, names);
		}

		/// <summary>
		/// Выборка по типу объектов типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="names">Типы выбираемых объектов</param>
		/// <returns>Коллекция выбранных объектов</returns>
		protected virtual List<LookupInterface> SelectAllInternal(DbManager db, params StockName[] names)
		{
			// Each type group loads its records in parallel on its own DbManager, because one
			// connection cannot be shared across threads. The order of the result is not defined.
			return 
				SelectAllByType(db, names).AsParallel().SelectMany(a => 
				{
					using (DbManager db2 = new DbManager())
					{
						return LoadInnerStocks(db2, a.Value, a.Key);
					}
				}).ToList();
		}

		/// <summary>
		/// Обновление объекта типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="obj">Обновляемый объект</param>
		/// <returns>Возвращает количество записей, обновленных в БД</returns>
		public override int Update(DbManager db, [NotNull] LookupInterface obj)
		{
			return this.InternalTransaction(db, () =>
				{
					var query = new GlobalIdQuery(db);
					// The record is saved through its own accessor when one is registered for its
					// runtime type. Otherwise GlobalIdQuery is used. Only the entry's update count
					// is returned.
					var accessorObj = MapDictionary.GetAccessorFor(obj.Stock.GetType(), db);
					int result = query.Update(db, obj);


					if (accessorObj == null)
					{
						query.Update(db, obj.Stock);

					}
					else
					{
						accessorObj.SimpleUpdate(db, obj.Stock);
					}

					obj.AcceptChanges();
					return result;
				});
		}

		/// <summary>
		/// Обновление объекта-папкки типа LookupInterface
		/// </summary>
		/// <param name="lookupItf">Обновляемый объект</param>
		/// <returns>Возвращает количество записей, обновленных в БД</returns>
		public int UpdateFolder(LookupInterface lookupItf)
		{
			return this.Exec(UpdateFolder, lookupItf);
		}

		/// <summary>
		/// Обновление объекта-папкки типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="lookupItf">Обновляемый объект</param>
		/// <returns>Возвращает количество записей, обновленных в БД</returns>
		public int UpdateFolder([NotNull] DbManager db, [NotNull] LookupInterface lookupItf)
		{
			return this.InternalTransaction(db, () =>
				{
					var result = new GlobalIdQuery(db).Update(db, lookupItf);
					lookupItf.AcceptChanges();

					return result;
				});
		}

		/// <summary>
		/// Добавление объекта типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="newObj">Добавляемый объект</param>
		/// <returns>Возвращает количество записей, обновленных в БД</returns>
		public override int Insert([NotNull] DbManager db, [NotNull] LookupInterface newObj)
		{
			return this.InternalTransaction(db, () =>
				{
					var query = new GlobalIdQuery(db);
					//если не установлен, то установим его 
					if (newObj.Stock != null && newObj.Stock.IsNotCommitted)
					{
						var accessorObj = MapDictionary.GetAccessorFor(newObj.Stock.GetType(), db);
						if (accessorObj != null)
							accessorObj.SimpleInsert(db, newObj.Stock);
						else
							query.Insert(db, newObj.Stock);
					}
					// The returned count covers the entry row only.
					var result = query.Insert(db, newObj);
					newObj.AcceptChanges();
					return result;
				});
		}

		/// <summary>
		/// Добавление объекта-папки типа LookupInterface
		/// </summary>
		/// <param name="newFolder">Добавляемый объект</param>
		/// <returns>Возвращает количество записей, обновленных в БД</returns>
		public int InsertFolder(LookupInterface newFolder)
		{
			return this.Exec(InsertFolder, newFolder);
		}

		/// <summary>
		/// Добавление объекта-папки типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="newFolder">Добавляемый объект</param>
		/// <returns>Возвращает количество записей, обновленных в БД</returns>
		public int InsertFolder(DbManager db, LookupInterface newFolder)
		{
			if (newFolder == null)
				throw new ArgumentNullException("newFolder");
			// Unlike Insert, this does not open a transaction of its own.
			var result = new GlobalIdQuery(db).Insert(db, newFolder);
			newFolder.AcceptChanges();
			return result;
		}

		/// <summary>
		/// Удаление объекта типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="obj">Удаляемый объект</param>
		/// <returns>Возвращает количество удаленных записей</returns>
		public override int Delete(DbManager db, LookupInterface obj)
		{
			return this.InternalTransaction(db, () =>
				{
					// The entry is deleted before its record, both in the same transaction. A
					// folder, or a record id of 0 or less, leaves only the entry removed.
					var result = DeleteSelf(db, obj);

					//Надо еще удалить статью :)
					//Если это не может быть объект типа Folder, то тогда
					if (!obj.IsFolder && obj.Stock.Id>0)
					{
						var accessorObj = MapDictionary.GetAccessorFor(obj.LookupType, db);
						if (accessorObj != null)
							accessorObj.SimpleDelete(db, obj.Stock);
						else
							new GlobalIdQuery(db).Delete(db, obj.Stock);
					}
					
					return result;
				});
		}

		/// <summary>
		/// Удаляет только записи LookupInterface, но не сам объект
		/// </summary>
		public int DeleteSelf(DbManager db, LookupInterface obj)
		{
			var query = new GlobalIdQuery(db);
			var result = query.Delete(db, obj);

			return result;
		}

		/// <summary>
		/// Удаляет только записи LookupInterface, но не сам объект
		/// </summary>
		public int DeleteSelf(LookupInterface obj)
		{
			return this.Exec(DeleteSelf, obj);
		}

		/// <summary>
		/// Удаление объекта-папки типа LookupInterface
		/// </summary>
		/// <param name="obj">Удаляемый объект</param>
		/// <returns>Возвращает количество удаленных записей</returns>
		public int DeleteFolder(LookupInterface obj)
		{
			return this.Exec(DeleteFolder, obj);
		}

		/// <summary>
		/// Удаление объекта-папки типа LookupInterface
		/// </summary>
		/// <param name="db">Объект базы данных</param>
		/// <param name="obj">Удаляемый объект</param>
		/// <returns>Возвращает количество удаленных записей</returns>
		public virtual int DeleteFolder(DbManager db, [NotNull] LookupInterface obj)
		{
			var query = new GlobalIdQuery(db);
			var result = query.Delete(db, obj);

			return result;
		}

		/// <summary>
		/// Удалить записи типа LookupInterface без лицевого счета
		/// </summary>
		/// <param name="db">Открытая база данных</param>
		protected static void DeleteUnusedLookupInterfaces(DbManager db)
		{
			// Stock.Id is cast to int? so the null comparison applies to the database column.
			db.GetTable<LookupInterface>().Where(_ => _.IsFolder == false && (int?)_.Stock.Id == null).Delete();
		}

		/// <summary>
		/// Запускает глобальную проверку данных
		/// </summary>
		public void RepairAll()
		{
			this.ExecVoid(RepairAll);
		}

		/// <summary>
		/// Запускает глобальную проверку данных
		/// </summary>
		/// <param name = "db">открытая база данных</param>
		public void RepairAll(DbManager db)
		{
			// Only types that already have entries get repaired.
			StockName[] stocks =
				(from itf in db.GetTable<LookupInterface>() select itf.LookupType).Distinct().ToArray();
			RepairAll(db, stocks);
		}

		/// <summary>
		/// Проверяет, все ли параметры в используемой для хранения таблице БД заведены до конца типа биллинговому учету STOCK банка,
		/// а так же убедится, что все родители 
		/// </summary>
		/// <param name = "stocks">коллекция имен, проверяемых типов данных</param>
		public void RepairAll(params StockName[] stocks)
		{
			this.ExecVoid(RepairAll, stocks);
		}

		/// <summary>
		/// Проверяет, все ли параметры в используемой для хранения таблице БД заведены до конца типа биллинговому учету STOCK банка,
		/// а так же убедится, что все родители 
		/// </summary>
		/// <param name = "db">открытая база данных</param>
		/// <param name = "stocks">коллекция имен, проверяемых типов данных</param>
		public void RepairAll(DbManager db, params StockName[] stocks)
		{
			foreach (StockName stock in stocks)
				Repair(db, stock);
		}

		/// <summary>
		/// Проверяет и корректирует структуру категорий для дерева диалога копирования
		/// </summary>
		public void RepairCategory()
		{
			this.ExecVoid(RepairCategory);
		}

		protected void Repair(DbManager db, StockName stockName)
		{
			//чистим записи, по необходимости
			DeleteUnusedLookupInterfaces(db);

			if (MapDictionary.BltObjectType(stockName) == null)
			{
				throw new InvalidOperationException("Не зарегистрирован тип для: " + stockName);
			}

			
			var accessor = MapDictionary.GetAccessorFor(stockName, db);
			if (accessor == null)
			{
				throw new InvalidOperationException("Не зарегистрирован аксессор для: " + stockName);
			}

			// Each type gets its own root folder id, the type's numeric value negated, so it
			// cannot clash with a positive row id. Entries without a valid parent are moved under
			// this root.
			int parentId = -(int)stockName;

			//Установка родителя по умолчанию для всех элементов справочника, кому не назначен родитель
			var table = db.GetTable<LookupInterface>();
			// An entry is re-parented when its ParentId matches no row in the table, unless it
			// already points at the type's root id. That root id has no row of its own, so this
			// exception keeps the update from touching those entries again.
			var q = table.Where(_ => _.LookupType == stockName && (!(table.Select(p => p.Id)).Contains(_.ParentId) && (_.ParentId != parentId)));
			q.Set(_ => _.ParentId, parentId).Update();

			// An entry that is its own parent, or has ParentId 0, would make a cycle or hang at
			// the top level. It is moved under the type's root as well.
			table.Where(_ => (_.ParentId == _.Id || _.ParentId == 0) && _.LookupType == stockName).Set(_ => _.ParentId, parentId).Update();

			var innerStocks = accessor.SelectLookup(db);
			if (innerStocks.Count == 0)
				return;
			//поиск итфов
			var coll = SelectAllByType(db, stockName).ToList();
			if (coll.Count == 0)
				coll.Add(new KeyValuePair<StockName, IEnumerable<LookupInterface>>(stockName, new List<LookupInterface>()));
			//надо загрузить все, чтобы проверить дубли LookupInterface, в которых остались дубликаты, когда ссылались 
			//несколько счетов в одном лицевом счете
			var collection = coll[0];
			var itfs = collection.Value;

			//пробежим по итфам и сформируем справочник справочников :D
			Dictionary<int, LookupInterface> uniqueitfs = new Dictionary<int, LookupInterface>(40);
			List<int> del = new List<int>();
			foreach (LookupInterface itf in itfs)
			{
				if (!itf.IsFolder)
				{
					// For each record id only the first entry read is kept. Later entries for the
					// same record go on the delete list, so which one survives depends on row
					// order.
					if (uniqueitfs.ContainsKey(itf.Stock.Id))
					{
						//значит это дубликат, удалим его
						del.Add(itf.Id);
					}
					else
					{
						uniqueitfs.Add(itf.Stock.Id, itf);
					}
				}
			}

			//теперь пройдемся по коллекции товаров, и проверим, есть ли они 
			foreach (Stock innerStock in innerStocks)
			{
				// Every record the type's accessor returns must have an entry. A missing one is
				// created under the root folder, with the record's name as its display text when
				// it has one.
				if (!uniqueitfs.ContainsKey(innerStock.Id))
				{
					//добавим товар
					LookupInterface itf = Stock.CreateInstance<LookupInterface>();
					itf.LookupType = stockName;
					itf.IsFolder = false;
					itf.Stock = innerStock;
					itf.ParentId = parentId;
					itf.ViewString = innerStock is INamedEntity ? ((INamedEntity) innerStock).Name : "<нет имени>";
					SimpleInsert(db, itf);
				}
			}
			//теперь удаляем все дубликаты
			table.Delete(_ => del.Contains(_.Id));
		}

		/// <summary>
		/// Выборка записи LookupInterface по Stock
		/// </summary>
		/// <param name="db">открытая база данных</param>
		public LookupInterface Select(DbManager db, Stock innerStock)
		{
			var itfs = db.GetTable<LookupInterface>();
			// The record's type is mapped to a StockName, because the same record id can appear
			// under different types.
			return (itfs.Where(s => s.Stock.Id == innerStock.Id &&
									(StockName)MapDictionary.GetStockName(innerStock.GetType()) == s.LookupType)).FirstOrDefault();
		}

		/// <summary>
		/// Выборка записи LookupInterface по Stock
		/// </summary>
		public LookupInterface Select(Stock innerStock)
		{
			return this.Exec(Select, innerStock);
		}
	}
}
