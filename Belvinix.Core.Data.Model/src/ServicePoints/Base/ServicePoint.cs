/*
 * Models a service point as an abstract stock container tied to one SuperAccount, and keeps its
 * own AccountStocks list in step with that account's list. Two event handlers do the syncing.
 * Stocks added to the point get the SuperAccount as owner, stocks deleted from the SuperAccount
 * are dropped from the point, and every change clears a lazily built set of active stock category
 * ids. GetStocksFromSA swaps the point's stock objects for the SuperAccount's instances with the
 * same id. The nested factory reads the Type or SpType column during mapping and picks the
 * CashDesk, Checkpoint or ProcatService mapper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Common;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using HashSet = System.Collections.Generic.HashSet<int>;

namespace Belvinix.Core.Data.Model.ServicePoints.Base
{
	/// <summary>
	/// Определяет точку обслуживания.
	/// </summary>
	[MapField("ServicePointId", "Id")]
	[MapField("SuperAccountId", "SuperAccount.Id")]
	[MapField("Type", "SpType")]
	[Identity(FieldName = "Id")]
	[ObjectFactory(typeof (ServicePointFactory))]
	[DebuggerDisplay("SP {SpType} #{Id}, Name: {Name}, SAName: {SuperAccount.Name}, StockCount: {AccountStocks.Count} Load: {LoadState}")]
	public abstract class ServicePoint : ParentStockBase, ISuperAccount
	{
		/// <summary>
		/// Same text as the DebuggerDisplay attribute, without the trailing load state.
		/// </summary>
		internal const string DbgDisplayPrefix = "SP {SpType} #{Id}, Name: {Name}, SAName: {SuperAccount.Name}, StockCount: {AccountStocks.Count}";

		/// <summary>
		/// Тип точки обслуживания.
		/// </summary>
		public abstract ServicePointType SpType { get; }

		/// <summary>
		/// Идентификатор точки обслуживания.
		/// </summary>
		[Identity]
		[PrimaryKey]
		public abstract override int Id { get; set; }

		/// <summary>
		/// Признак внутренней точки обслуживания.
		/// </summary>
		public abstract bool IsInternal { get; set; }

		/// <summary>
		/// Получает двухсимвольный тип Точки обслуживания для создания дочерних сущностей
		/// </summary>
		/// <param name="t">Тип Точки обслуживания</param>
		/// <returns>Двухсимвольный тип Точки обслуживания</returns>
		public static ServicePointType GetSpTypeCode(Type t)
		{
			// Only strict subclasses pass, so typeof(ServicePoint) itself throws here.
			if (!t.IsSubclassOf(typeof (ServicePoint)))
			{
				throw new ArgumentException("t");
			}
			// The simple class name selects the code, not the namespace: typeof(CashDesk) yields
			// ServicePointType.CashDesk, and any other subclass name throws NotSupportedException.
			switch (t.Name)
			{
				case "CashDesk":
					return ServicePointType.CashDesk;
				case "Checkpoint":
					return ServicePointType.Checkpoint;
				case "ProcatService":
					return ServicePointType.ProcatService;
				default:
					throw new NotSupportedException("Unknown Sp type " + t.FullName);
			}
		}

		#region Основные отношения

		#region SuperAccount
		/// <summary>
		/// Супераккаунт, связанный с ТО.
		/// </summary>
		[Association(CanBeNull = false, ThisKey = "SuperAccount.Id", OtherKey = "Id")]
		[NotNull]
		public SuperAccount SuperAccount
		{
			get { return _superAccount; }
			set
			{
				// Moves the deletion listener from the old SuperAccount's stock list to the new
				// one; the constructor's placeholder account means there is always an old one to
				// detach from.
				_superAccount.AccountStocks.OnListAddRemove -= Owner_OnListAddRemove;
				_superAccount = value;
				_superAccount.AccountStocks.OnListAddRemove += Owner_OnListAddRemove;
			}
		}

		void Owner_OnListAddRemove(AccountStockContainer sender, AccountStock accountStock, ListChangedType changedType)
		{
			// Ignored while mapping, so loading data does not trigger list syncing.
			if (IsInMapping) return;
			if (changedType == ListChangedType.ItemDeleted)
			{
				// A stock removed from the SuperAccount disappears from this point too.
				AccountStocks.Remove(accountStock);
			}
			// Any change to the SuperAccount's stocks invalidates the category cache, and
			// GetCategoriesIndex rebuilds it on its next call.
			_catecoriesIndex = null;
		}

		/// <summary>
		/// Окупаккаунт ТО.
		/// </summary>
		private SuperAccount _superAccount;
		#endregion

		#endregion

		/// <summary>
		/// Кэш идентификаторов категорий активных стоков.
		/// </summary>
		private HashSet _catecoriesIndex;

		#region Конструкторы
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		protected ServicePoint()
		{
			AccountStocks.OnListAddRemove += OnMyListAddRemove;

			// A placeholder account, so the SuperAccount setter always has a previous account to
			// unsubscribe from and added stocks always have an owner to receive.
			_superAccount = TypeAccessor<SuperAccount>.CreateInstance();
			_superAccount.AccountStocks.OnListAddRemove += Owner_OnListAddRemove;
		}

		void OnMyListAddRemove(AccountStockContainer sender, AccountStock accountstock, ListChangedType changedtype)
		{
			if (IsInMapping) return;
			if (changedtype == ListChangedType.ItemAdded)
			{
				// Added stocks are owned by the SuperAccount, not by the point itself.
				accountstock.Owner = SuperAccount;
			}
			else if (changedtype == ListChangedType.Reset)
			{
				// A Reset carries no single item, so every stock in the list is re-owned.
				foreach (AccountStock stock in AccountStocks)
				{
					stock.Owner = SuperAccount;
				}
			}
			_catecoriesIndex = null;
		}

		#endregion
		
		/// <summary>
		/// Выставляет стоки точки обслуживания из супераккаунта.
		/// </summary>
		/// <exception cref="InvalidOperationException">Не найден сток на ТО или у супераккаунта, либо не совпадают типы на одном, либо одном с двух объектов оказался <value>null</value>.</exception>
		public void GetStocksFromSA()
		{
			// Pairs are gathered first and applied in a second loop, because assigning into
			// AccountStocks while the foreach enumerates it would break the enumeration.
			var toReplace = new List<AccountStock>();
			var newSa = new List<AccountStock>();

			foreach (AccountStock stock in AccountStocks)
			{
				if (stock == null) throw new InvalidOperationException(String.Format("Null у точки обслуживания {0}({1})", Id, Name));

				// Example: the point holds instance A of stock 7 and the SuperAccount holds
				// instance B of stock 7. A goes to toReplace and B to newSa at the same position,
				// and the second loop puts B at A's index.
				AccountStock stockFromSa = SuperAccount.Find<AccountStock>(stock.Id); //Ищем среди стоков ТО i-й стоки ТО владельца
				if (stockFromSa == null) throw new InvalidOperationException(String.Format("У точки обслуживания {0}({1}) найден сток {2}({3}), которого нет у владельца {4}({5})", Id, Name, stock.Id, stock.Name, SuperAccount.Id, SuperAccount.Name));
				if (stock.GetType() != stockFromSa.GetType()) throw new InvalidOperationException(string.Format("Стоки точки обслуживания и её влядельца с id {0} имеют разные типы - {1} и {2} соответственно", stock.Id, stock.GetType().FullName, stockFromSa.GetType().FullName));
				// Stocks already shared as the same instance need no change.
				if (!ReferenceEquals(stock, stockFromSa))
				{
					toReplace.Add(stock);
					newSa.Add(stockFromSa);
				}
			}

			for (int i = 0; i < toReplace.Count; i++)
			{
				AccountStock replaceStock = toReplace[i];
				AccountStock replacementStock = newSa[i];

				// Guards that the two paired lists stayed aligned by id.
				if (replaceStock.Id != replacementStock.Id)
					throw new InvalidOperationException("ServicePoint.GetStocksFromSA");

				int index = AccountStocks.IndexOf(replaceStock);
				AccountStocks[index] = replacementStock;
			}
		}

		/// <summary>
		/// Возвращает <see cref="StockName"/>, соответствующий <see cref="ServicePointType"/>.
		/// </summary>
		/// <param name="spType"><see cref="ServicePointType"/></param>
		/// <returns><see cref="StockName"/></returns>
		public static StockName Convert(ServicePointType spType)
		{
			switch (spType)
			{
				case ServicePointType.CashDesk:
					return StockName.CashDesk;
				case ServicePointType.Checkpoint:
					return StockName.Checkpoint;
				case ServicePointType.ProcatService:
					// Procat service points map to the BRK stock name.
					return StockName.BRK;
			}
			throw new ArgumentException("Неизвестный ServicePointType");
		}

		public HashSet GetCategoriesIndex()
		{
			// Building runs under SyncRoot, so concurrent callers build the set once. The returned
			// set is the cached instance itself, shared until the next list change sets the field
			// to null.
			lock (SyncRoot)
			{
				if (_catecoriesIndex == null)
				{
					_catecoriesIndex = new HashSet();
					// Only active stocks contribute their category id; duplicate ids collapse in
					// the set.
					foreach (AccountStock accountStock in AccountStocks
						.Where(a => a.IsActive)
						.OfType<AccountStock>())
					{
						_catecoriesIndex.Add(accountStock.StockCategory.Id);
					}
				}
			}
			return _catecoriesIndex;
		}

		/// <summary>
		/// Фабрика create для типов <see cref="ServicePoint"/>.
		/// </summary>
		public class ServicePointFactory : IObjectFactory
		{
			public object CreateInstance(TypeAccessor typeAccessor, InitContext context)
			{
				// With a null context, or a LINQ query whose mapper already has inheritance
				// mapping, type discrimination is skipped and the requested type is built
				// directly.
				if (context == null || context.IsLinqSource && context.ObjectMapper.InheritanceMapping != null && context.ObjectMapper.InheritanceMapping.Count > 0)
				{
					return typeAccessor.CreateInstance();
				}

				if (context.DataSource == null && context.Parameters == null)
				{
					return typeAccessor.CreateInstance();
				}

				int fieldIndex = -1;

				// The column lookup ignores case and accepts either name, matching the Type to
				// SpType field mapping on the class.
				for (int i = 0; i < context.DataSource.Count; i++)
				{
					string sName = context.DataSource.GetName(i);
					if (sName.ToLower() == "Type".ToLower() || sName.ToLower() == "SpType".ToLower())
					{
						fieldIndex = i;
						break;
					}
				}

				if (fieldIndex == -1)
					throw new IndexOutOfRangeException(
						@"Тип точки обслуживания ""Type"" или ""SpType"" не найден в источнике данных");

				// Reads the current row's discriminator and converts it to ServicePointType
				// through the mapping schema.
				int temp = context.DataSource.GetInt32(context.SourceObject, fieldIndex);
				var spType = context.MappingSchema.ConvertTo<ServicePointType, int>(temp);

				// Replacing context.ObjectMapper makes the rest of the mapping use the concrete
				// subclass's field map.
				switch (spType)
				{
					case ServicePointType.CashDesk:
						context.ObjectMapper = context.MappingSchema.GetObjectMapper(typeof (CashDesk));
						break;
					case ServicePointType.Checkpoint:
						context.ObjectMapper = context.MappingSchema.GetObjectMapper(typeof (Checkpoint));
						break;
					case ServicePointType.ProcatService:
						context.ObjectMapper = context.MappingSchema.GetObjectMapper(typeof (ProcatService));
						break;

					default:
						throw new Exception(string.Format("Неизвестный тип точки обслуживания: {0}", spType));
				}

				// The chosen subclass's accessor creates the object with the same context.
				return (ServicePoint) context.ObjectMapper.TypeAccessor.CreateInstance(context);
			}
		}
	}
}
