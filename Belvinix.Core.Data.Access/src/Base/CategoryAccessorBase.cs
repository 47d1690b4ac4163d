namespace Belvinix.Core.Data.Access.Base
{
	using System;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	
	using BLToolkit.Aspects;
	using BLToolkit.Common;
	using BLToolkit.Data;
	using BLToolkit.Data.Linq;

	using Belvinix.Core.Data.Model;
	using Belvinix.Core.Data.Model.Accounting;
	using Belvinix.Core.Data.Model.Base;
	using Belvinix.Core.Data.Model.Tariffs;
	using Belvinix.Core.Data.Model.ItfClasses.Base;

	/// <summary>
	/// Абстрактный класс акцессора для работы со справочниками, наследующимеся от базовой учетной сущности - оборудования (типа Оборудование 6кВ или Оборудование 0.4кВ).
	/// </summary>
	/// <typeparam name="T">Тип модели справочника</typeparam>
	/// <typeparam name="P">Тип родительской модели (Оборудование).</typeparam>
	public abstract class CategoryAccessorBase<T, P, TA> : TypableStockAccessorBase<T, P, TA>
		where T : P
		where P : Category
		where TA: CategoryAccessorBase<T,P, TA>
	{
		///<summary>Выбрать все объекты в словарь</summary>
		[Cache]
		public virtual Dictionary<int, T> SelectDictionary(DbManager db)
		{
			// Keys come from Id, so two categories with the same Id make ToDictionary throw; an
			// empty SelectAll gives an empty dictionary.
			return SelectAll(db).ToDictionary(a => a.Id);
		}

		///<summary>Выбрать все объекты в словарь</summary>
		[Cache]
		public virtual Dictionary<Type, List<T>> SelectTypeDictionary(DbManager db)
		{
			// лучше иметь запас в количестве корзин, чтобы колиизии меньше
			Dictionary<Type, List<T>> result = new Dictionary<Type,List<T>>(10);
			foreach(var item in SelectAll(db))
			{
				List<T> list;
				// Items are grouped by the ordinal type returned for their runtime type, not by
				// the runtime type itself, so several derived types can share one list.
				var type = MapDataDictionary.GetOrdinalType(item.GetType()); //создаём словарь по базовым типам
				if (!result.TryGetValue(type,out list))
				{
					// The capacity is only a sizing hint; lists grow past it as needed.
					list = new List<T>(40); // и здесь бы запасик оставить
					result.Add(type,list);
				}
				list.Add(item);
			}
			return result;
		}

		// --------------------------- SelectAll ---------------------------------

		///<summary>Выбрать все объекты</summary>
		[Cache]
		public override List<T> SelectAll(DbManager db)
		{
			// Категории прочитаны со своими свойствами: прокат выдаёт инвентарь только загруженной категории
			var list = base.SelectAll(db);
			list.ForEach(c => c.LoadState = StockLoadState.Plain);
			return list;
		}

		// --------------------------- SelectByKey ---------------------------------

		///<summary>Выбрать объект по ключу</summary>
		///<param name="db">Менеджер базы данных</param>
		///<param name="id">Значение ключа</param>
		///<returns>Найденный объект</returns>
		public override T SelectByKey(DbManager db, int id)
		{
			T result;

			// Lookup goes through the cached dictionary, so a missing id returns default(T), which
			// is null for a reference type, instead of throwing.
			SelectDictionary(db).TryGetValue(id, out result);

			return result;
		}

		// --------------------------- Insert ---------------------------------
		
		///<summary>Вставить объект в базу</summary>
		///<param name="db">Менеджер базы данных</param>
		///<param name="newObj">Новый объект</param>
		///<returns>Количество затронутых записей</returns>
		[ClearCache]
		[ClearCache(typeof(CategoryAccessor))]
		public override int Insert([NotNull]DbManager db, [NotNull]T newObj)
		{
			return base.Insert(db, newObj);
		}

		// --------------------------- Update ---------------------------------
		
		///<summary>Обновить объект в базе</summary>
		///<param name="db">Менеджер базы данных</param>
		///<param name="obj">Объект</param>
		///<returns>Количество затронутых записей</returns>
		[ClearCache]
		[ClearCache(typeof(CategoryAccessor))]
		public override int Update(DbManager db, T obj)
		{
			return base.Update(db, obj);
		}

		// --------------------------- Delete ---------------------------------
		
		///<summary>Удалить объект из базы</summary>
		///<param name="db">Менеджер базы данных</param>
		///<param name="obj">Объект</param>
		///<returns>Количество затронутых записей</returns>
        [ClearCache]
        [ClearCache(typeof(CategoryAccessor))]
        public override int Delete(DbManager db, T obj)
		{
			// Tariffs, lookup rows and the category are deleted in one transaction, reusing the
			// caller's transaction if one is already open.
			return DataAccessorExtensions.InternalTransaction(this, db, () => 
			{
                // все таблицы с классами, связанными с данной маркой удаляем
                BaseTariffAccessor.CreateInstance().Delete(db, (Category)obj);

			    // удаляем непривязанные классы
			    db.GetTable<LookupInterface>().Where(_=>_.LookupType == obj.StockType && _.Stock.Id == obj.Id).Delete();

			    // удаление таблицы расширенных данных
			    (from l in db.GetTable<LookupInterface>()
			     join a in db.GetTable<AccountStock>() on l.Stock.Id equals a.Id
                 where l.LookupType == a.StockType && a.StockCategory.Id == obj.Id
			     select l).Delete();

			    // The category row goes last, after the tariff and lookup rows that reference it
			    // are gone.
			    return BaseDelete(db, obj);
			});
		}

        /// <summary>
        /// The lambda calls base.Delete through this helper because the transaction wrapper takes a
        /// delegate and cannot call the base override directly.
        /// </summary>
        private int BaseDelete(DbManager db, T obj)
        {
            return base.Delete(db, obj);
        }


		#region SimpleAccessor

		/// <summary>
		/// Each read is cached and each write clears this accessor's cache and the CategoryAccessor
		/// cache, so the simple and typed paths stay consistent.
		/// </summary>
		[Cache]
		public override IList SimpleSelectAll(DbManager db)
		{
			return base.SimpleSelectAll(db);
		}

		[Cache]
		public override object SimpleSelectByKey(DbManager db, int id)
		{
			return base.SimpleSelectByKey(db, id);
		}

		[ClearCache]
		[ClearCache(typeof(CategoryAccessor))]
		public override int SimpleInsert(DbManager db, object newObj)
		{
			return base.SimpleInsert(db, newObj);
		}

		[ClearCache]
		[ClearCache(typeof(CategoryAccessor))]
		public override int SimpleUpdate(DbManager db, object obj)
		{
			return base.SimpleUpdate(db, obj);
		}

		[ClearCache]
		[ClearCache(typeof(CategoryAccessor))]
		public override int SimpleDelete(DbManager db, object obj)
		{
			return base.SimpleDelete(db, obj);
		}

		#endregion
	}
}
