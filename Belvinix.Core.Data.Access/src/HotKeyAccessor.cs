using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Класс аксессор для работы с таблицей DB.HotKey
	/// </summary>
	public abstract class HotKeyAccessor : DataAccess<HotKey, HotKeyAccessor>
	{
		/// <summary>
		/// Метод обновляет hotKey и обновляет servicePointId у By-Key
		/// </summary>
		/// <param name="db">Текущая база</param>
		/// <param name="hotKey">Обекст класса HotKey, является относящимся</param>
		/// <param name="servicePointId">Операционное окно</param>
		/// <returns></returns>
		protected int Update(DbManager db, HotKey hotKey, int servicePointId)
		{
			// The service point is written into the key before saving, so the caller's object is
			// changed too.
			AutoIncrQuery<HotKey> query = new AutoIncrQuery<HotKey>();
			hotKey.ServicepointId = servicePointId;
			return query.Update(db, hotKey);
		}

		/// <summary>
		/// Метод обновляет текущую базу, через совпадения id и servicePointId
		/// </summary>
		/// <param name="obj">Обект hotKey</param>
		/// <param name="servicePointId">Операционное окно</param>
		/// <returns></returns>
		public virtual int Update(HotKey obj, int servicePointId)
		{
			return Exec(Update, obj, servicePointId);
		}

		/// <summary>
		/// <para>Метод через запрос добавляет в текущую базу новую строку</para>
		/// </summary>
		/// <param name="hotKey">HotKey - для ст</param>
		/// <param name="servicePointId">Операционное окно</param>
		/// <returns></returns>
		public virtual int Insert(HotKey hotKey, int servicePointId)
		{
			return Exec(Insert, hotKey, servicePointId);
		}

		/// <summary>
		/// <para>Метод добавления обекта HotKey в шаблон базу</para>
		/// </summary>
		/// <param name="db">База данных</param>
		/// <param name="hotKey">Обект для добавления</param>
		/// <param name="servicePointId">Операционное окно</param>
		/// <returns></returns>
		public virtual int Insert(DbManager db, HotKey hotKey, int servicePointId)
		{
			// The insert runs on the passed connection.
			AutoIncrQuery<HotKey> query = new AutoIncrQuery<HotKey>();
			hotKey.ServicepointId = servicePointId;
			return query.Insert(db, hotKey);
		}

		/// <summary>
		/// <para>Выборка строки таблицы DB.HotKey с соответствующими параметрами</para>
		/// </summary>
		/// <param name="stockId">ID программы перехода</param>
		/// <param name="stockType">Наименование таблицы для SELECT*FROM</param>
		/// <param name="servicePointId">Операционное окно</param>
		/// <returns></returns>
		public HotKey SelectBy(int stockId, StockName stockType, int servicePointId)
		{
			return Exec(SelectBy, stockId, stockType, servicePointId);
		}

		/// <summary>
		/// <para>Выборка строки таблицы DB.HotKey с соответствующими параметрами</para>
		/// </summary>
		/// <param name="db">Соединение с базой</param>
		/// <param name="stockId">ID программы перехода</param>
		/// <param name="stockType">Наименование таблицы для SELECT*FROM</param>
		/// <param name="servicePointId">Операционное окно</param>
		/// <returns></returns>
		public HotKey SelectBy(DbManager db, int stockId, StockName stockType, int servicePointId)
		{
			return DelSelectBy(db, stockId, stockType, servicePointId);
		}


		/// <summary>
		/// Compiled once; if several keys match, the first is returned.
		/// </summary>
		private static readonly Func<DbManager, int, StockName, int, HotKey> DelSelectBy = CompiledQuery.Compile(
			(DbManager db, int stockId, StockName stockType, int servicePointId)
			=> (from h in db.GetTable<HotKey>()
				where h.StockId == stockId && h.StockTypeId == stockType && h.ServicepointId == servicePointId
				select h).FirstOrDefault());

		/// <summary>
		/// Returns null when the desk has no keys. Keys whose product no longer exists are deleted
		/// from the database and left out of the panel.
		/// </summary>
		public virtual HotKeyPanel SelectHotKeyPanelByServicePointId(DbManager db, int servicePointId)
		{
			// Materialized first so deleting rows does not disturb the running query.
			var hotKeys = DelSelectByServicePointId(db, servicePointId).ToList();
			if (hotKeys == null || hotKeys.Count < 1)
				return null;
			var stockAccessor = StockAccessor.CreateInstance();
			var removeHotKey = new List<HotKey>();
			foreach (var hotKey in hotKeys)
			{
				var stock = stockAccessor.Select(db, hotKey);
				if (stock != null)
					hotKey.Stock = stock;
				else
				{
					// Hot key is unlinked. Delete from hot keys panel
					Delete(db, hotKey);
					removeHotKey.Add(hotKey);//так как нельзя удалевить  из списка котороый только что перебирал
				}
			}
			// Removed after the loop, since a list cannot change while it is being enumerated.
			removeHotKey.ForEach( k => hotKeys.Remove(k) );
			HotKeyPanel val = HotKeyPanel.CreateInstance();			
			val.CashDeskId = servicePointId;
			val.HotKeys = hotKeys;
			return val;
		}

		public HotKeyPanel SelectHotKeyPanelByServicePointId(int servicePointId)
		{
			return Exec(SelectHotKeyPanelByServicePointId, servicePointId);
		}

		/// <summary>
		/// Not materialized; each caller must enumerate it itself.
		/// </summary>
		private static readonly Func<DbManager, int, IQueryable<HotKey>> DelSelectByServicePointId = CompiledQuery.Compile(
			(DbManager db, int servicepointId)
			=> from h in db.GetTable<HotKey>()
				where h.ServicepointId == servicepointId
				select h);

		/// <summary>
		/// Keys are read from configPoint but kept only if servicePoint has an active account stock
		/// of the same id and type; the panel belongs to servicePoint.
		/// </summary>
		public virtual HotKeyPanel SelectHotKeyPanelByServicePoint(DbManager db, ServicePoint servicePoint, ServicePoint configPoint)
		{
			var hotKeys = DelSelectByServicePointId(db, configPoint.Id).ToList();
			if (hotKeys == null || hotKeys.Count < 1)
				return null;
			var stockAccessor = StockAccessor.CreateInstance();
			var lst = new List<HotKey>();
			foreach (var hotKey in hotKeys)
			{
				foreach (var accountStock in servicePoint.AccountStocks)
				{
					if (!accountStock.IsActive)
						continue;
					var stock = accountStock.StockCategory;
					if (stock == null ||
						hotKey.StockId != stock.Id ||
						hotKey.StockTypeId != MapDictionary.GetStockName(stock.GetType()))
						continue;
					// The product is looked up only for the first matching stock; the break stops
					// further matches.
					var newStock = stockAccessor.Select(db, hotKey);
					if (newStock != null)
					{
						hotKey.Stock = newStock;
						lst.Add(hotKey);
					}
					else
					{
						// Hot key is unlinked. Delete from hot keys panel
						Delete(db, hotKey);
					}
					break;
				}
			}
			HotKeyPanel val = HotKeyPanel.CreateInstance();
			val.CashDeskId = servicePoint.Id;
			val.HotKeys = lst;
			return val;
		}

		public HotKeyPanel SelectHotKeyPanelByServicePoint(ServicePoint servicePoint, ServicePoint configPoint)
		{
			return Exec(SelectHotKeyPanelByServicePoint, servicePoint, configPoint);
		}

	}
}
