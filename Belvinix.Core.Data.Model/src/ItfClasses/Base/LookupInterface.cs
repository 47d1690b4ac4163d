namespace Belvinix.Core.Data.Model.ItfClasses.Base
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Globalization;
	using System.Xml.Serialization;
	using BLToolkit.Common;
	using BLToolkit.DataAccess;
	using BLToolkit.EditableObjects;
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using BLToolkit.TypeBuilder;
	using BLToolkit.Validation;
	using Belvinix.Common;
	using Belvinix.Common.Misc;
	using Belvinix.Common.Misc.DataAccess;
	using Belvinix.Core.Data.Model.Base;
	using Belvinix.Common.Misc.Extensions.System;
	using Interfaces;
	using Properties;
	using ReportsHelper = Belvinix.Common.Misc.ReportsHelper;

	/// <summary>
	/// Названия всех типов точечной инвентаризации
	/// </summary>
	[MapField("LookupInterfaceId", "Id")]
	[MapField("LookupLink", "Stock.Id")]
	[DebuggerDisplay(DbgDisplayPrefix + DbgDisplayPostfix)]
	public abstract class LookupInterface : Stock, INamedEntity
	{
		/// <summary>
		/// Префикс для вывода в дебаггере
		/// </summary>
		/// <remarks>Константа, т.к. при использовании именованных констант в атрибуте <see cref="DebuggerDisplayAttribute"/>
		/// возникает InvalidOperationException внутри механизма отладки VS, см. https://connect.microsoft.com/VisualStudio/feedback/details/511845 </remarks>
		internal const string DbgDisplayPrefix = @"LI #{Id}.";

		/// <summary>
		/// Постфикс для вывода в дебаггере
		/// </summary>
		/// <remarks>Константа, т.к. при использовании именованных констант в атрибуте <see cref="DebuggerDisplayAttribute"/>
		/// возникает InvalidOperationException внутри механизма отладки VS, см. https://connect.microsoft.com/VisualStudio/feedback/details/511845 </remarks>
		internal const string DbgDisplayPostfix = @" ParentId: {ParentId}, ViewString: {ViewString}, LookupType: {LookupType}, StockId: {Stock.Id}";

		/// <summary>
		/// Конструктор
		/// </summary>
		protected LookupInterface()
		{
			// The constructor always supplies a Stock, but it can still be set to null later. The
			// accept, reject, audit and IsDirty members check for that.
			Stock = TypeAccessor<Stock>.CreateInstance();
		}

		/// <summary>
		/// Идентификатор родительского объекта
		/// </summary>
		public abstract int ParentId { get; set; }

		/// <summary>
		/// Название объекта из справочника
		/// </summary>
		[DisplayName("Имя")]
		[MaxLength(100, "Максимальная длина имени не должна превышать 100 символов")]
		[Required("Имя является обязательным полем для заполнения")]
		[Trimmable]
		public abstract string ViewString { get; set; }

		/// <summary>
		/// Признак того, является ли текущий объект папкой
		/// </summary>
		public abstract bool IsFolder { get; set; }

		/// <summary>
		/// Тип объекта справочника
		/// </summary>
		public abstract StockName LookupType { get; set; }

		/// <summary>
		/// Некая связанная с данным справочным значением сущность
		/// </summary>
		[MapIgnore]
		[NoInstance]
		[InstanceType(typeof(InstancedEditableValue<Stock>))]
		public abstract Stock Stock { get; set; }

		/// <summary>
		/// Произвольные данные, связанные с данным объектом
		/// Может быть использовано для того, чтобы склеить его с нужным гуем
		/// </summary>
		[MapIgnore]
		[NoInstance]
		public abstract object Tag { get; set; }

		/// <summary>
		/// Данные, сериализуемые в XML
		/// </summary>
		[MemberMapper(typeof(SerializationMapper))]
		[NoInstance]
		public abstract LookupInterfaceExtendedData ExtendedData { get; set; }

		/// <summary>
		/// Установить новый Id
		/// </summary>
		/// <remarks>Переопределено дла внутреннего использования (например, при копировании запись вставляется, а потом переиндексируются ссылки)</remarks>
		public void SetId(int id)
		{
			Id = id;
		}

		/// <summary>
		/// Создать новый экземпляр объекта
		/// </summary>
		public new static LookupInterface CreateInstance()
		{
			return Map.CreateInstance<LookupInterface>();
		}

		/// <summary>
		/// Stock is skipped by mapping, so its edit state has to be accepted together with this
		/// object. When Stock is null, the base call is skipped too.
		/// </summary>
		protected override void AcceptStockChanges()
		{
			if (Stock != null)
			{
				base.AcceptStockChanges();
				Stock.AcceptChanges();
			}
		}

		/// <summary>
		/// This mirrors AcceptStockChanges. When Stock is null, neither the base nor the Stock
		/// rollback runs.
		/// </summary>
		protected override void RejectStockChanges()
		{
			if (Stock != null)
			{
				base.RejectStockChanges();
				Stock.RejectChanges();
			}
		}

		/// <summary>
		/// Возвращает типизированный список типизированных <see cref="Stock"/> из <see cref="LookupInterface"/>'с IList
		/// </summary>
		public static List<T> GetListOf<T>(List<LookupInterface> interfaces) where T : Stock
		{
			// Folders, null entries and stocks of other types are dropped. An empty input gives an
			// empty list.
			List<T> typedStocksList = new List<T>();
			foreach(LookupInterface li in interfaces) 
			{
				if (li != null && !li.IsFolder && li.Stock is T) 
				{
					typedStocksList.Add((T)li.Stock);
				}
			}

			return typedStocksList;
		}

		/// <summary>
		/// Возвращает коллекцию сток-обьектов, потомков родителя
		/// </summary>
		/// <param name="parent">Родитель, потомков которого поиск</param>
		/// <param name="lookupInterfaces">Коллекция <see cref="LookupInterface"/></param>
		/// <returns>Коллекция сток-обьектов, потомков родителя</returns>
		public static IList GetChildsList(LookupInterface parent, IList lookupInterfaces)
		{
			// This collects every descendant, at any depth, before filtering out folders. Folders
			// still pass through to their children.
			return GetStocksFromLookupInterfaces(ProcessTreeRecursive(parent, lookupInterfaces) as ArrayList);
		}

		/// <summary>
		/// The parent's direct children come first, followed by each child's subtree in turn. A
		/// cycle in ParentId would recurse without end; only self-parenting is excluded.
		/// </summary>
		private static IList ProcessTreeRecursive(LookupInterface parent, IList lookupInterfaces)
		{
			ArrayList childsList = (ArrayList)GetChildsListInternal(parent, lookupInterfaces);
			ArrayList ret = new ArrayList(childsList);
			foreach (LookupInterface li in childsList)
			{
				ret.AddRange(ProcessTreeRecursive(li, lookupInterfaces));
			}

			return ret;
		}

		private static IList GetStocksFromLookupInterfaces(IList lookupItfs)
		{
			IList lookups = new ArrayList();
			foreach (LookupInterface li in lookupItfs)
			{
				// Folders contribute no Stock. A non-folder with a null Stock adds a null entry.
				if (!li.IsFolder)
				{
					lookups.Add(li.Stock);
				}
			}

			return lookups;
		}

		/// <summary>
		/// Items that are not LookupInterface are ignored, and the parent itself is never its own
		/// child. Matching is by parent.Id, so two items sharing an Id match together.
		/// </summary>
		private static IList GetChildsListInternal(LookupInterface parent, IList lookupInterfaces)
		{
			IList childsIds = new ArrayList();
			foreach (object ls in lookupInterfaces)
			{
				LookupInterface lookup = ls as LookupInterface;
				if (lookup != null && !ls.Equals(parent) && lookup.ParentId == parent.Id)
				{
					childsIds.Add(lookup);
				}
			}

			return childsIds;
		}

		/// <summary>
		/// Имя объекта из справочника.
		/// </summary>
		/// <returns>Имя объекта из справочника (тоже самое, что <see cref="LookupInterface.ViewString"/>).</returns>
		[MapIgnore]
		public virtual string Name
		{
			get
			{
				return ViewString;
			}

			set
			{
				ViewString = value;
			}
		}

		/// <summary>
		/// Получить иконку для объекта из справочника
		/// </summary>
		public static int GetImageIndex(LookupInterface lookupInterface)
		{
			// Folder icon index 1 takes priority over any stock type.
			if (lookupInterface.IsFolder)
			{
				return 1;
			}

			// Категории, Акции, Тарифы, Активности, Скидки не создаются в инвентаризации,
			// они даже не представлены в MapDataDictionary, из-за чего вызов его метода кидает исключение.
			if (lookupInterface.Stock == null)
			{
				return -1;
			}

			return GetImageIndex(MapDataDictionary.GetStockName(lookupInterface.Stock.GetType()));
		}

		/// <summary>
		/// Имя объектов учета с типом для целей аудита
		/// </summary>
		public override string GetAuditEntityName()
		{
			if (Stock != null)
			{
				return Stock.GetAuditEntityName();
			}

			return string.Format("[{0}]", LookupType);
		}

		/// <summary>
		/// Возвращает основное представление элемента (<see cref="LookupInterface.ViewString"/>) 
		/// либо его локализованное представление <see cref="ExtendedData.Names"/>, если оно определено.
		/// </summary>
		/// <param name="cultureName">Имя культуры (например ru-RU)</param>
		/// <returns>Локализованное представление (или базовое, если локализованное не определено)</returns>
		public string GetLocaleOrDefaultViewString(string cultureName)
		{
			return GetLocaleOrDefaultViewString(new CultureInfo(cultureName));
		}

		/// <summary>
		/// Возвращает основное представление элемента (<see cref="LookupInterface.ViewString"/>) 
		/// либо его локализованное представление <see cref="ExtendedData.Names"/>, если оно определено.
		/// </summary>
		/// <param name="cultureInfo">Объект, описывающий культуру</param>
		/// <returns>Локализованное представление (или базовое, если локализованное не определено)</returns>
		public string GetLocaleOrDefaultViewString(CultureInfo cultureInfo)
		{
			if (ExtendedData == null || cultureInfo == null)
				return ViewString;

			// This falls back to ViewString only when no text exists for the culture. An existing
			// entry with empty text is still returned.
			var localeViewString = this.ExtendedData.Names.GetText(cultureInfo);
			if (localeViewString != null)
				return localeViewString.Text;

			return ViewString;
		}

		/// <summary>
		/// Получить иконку для объекта из справочника
		/// </summary>
		public static int GetImageIndex(StockName stockName)
		{
			// Several stock names share one icon group. Index 21 for Route is out of numeric
			// order. Anything unlisted gets -1.
			switch (stockName)
			{
				case StockName.FacilityType:
				case StockName.TariffFacility:
				case StockName.BypassFacility:
				case StockName.LockerFacility:
				case StockName.DetainmentFacility:
					return 2; // Facility
				case StockName.AccessType:
				case StockName.AccessEntrance:
				case StockName.AccessExit:
					return 3; // AccessType
				case StockName.ActivityType:
				case StockName.ActivityPlace:
					return 4; // ActivityType
				case StockName.DiscType:
				case StockName.RouteDiscount:
				case StockName.DiscountByPattern:
					return 5; // DiscType
				case StockName.Tariff:
					return 6; // Tariff
				case StockName.DetType:
				case StockName.DetPlace:
					return 9; // DetType
				case StockName.PledgeType:
				case StockName.StoredPledge:
				case StockName.PledgedItem:
					return 10; // PledgeType
				case StockName.CarType:
				case StockName.Car:
					return 11; // CarType
				case StockName.CardExtDataItem:
				case StockName.Extdataitem:
					return 12; // CardExtDataItem
				case StockName.Locker:
				case StockName.LockerType:
					return 13; // Locker
				case StockName.Tag:
				case StockName.StockCategory:
					return 14; // StockCategory
				case StockName.ReasonType:
					return 15; // ReasonType
				case StockName.Promotion:
					return 16; // Promotion
				case StockName.Form16TemplateContainer:
				case StockName.Form16Template:
				case StockName.Form16Data:
					return 17; // Form16
				case StockName.Route:
				case StockName.GuestRoute:
					return 21; // Route
				case StockName.Person:
					return 19; // Person
				case StockName.ClientLarge:
					return 20; // ClientLarge
				default:
					return -1;  // not found
			}
		}

		/// <summary>
		/// Был ли объект изменен
		/// </summary>
		[MapIgnore]
		public override bool IsDirty { get { return base.IsDirty || (Stock != null && Stock.IsDirty); } }
	}
}
