/*
 * Builds flat lists of LookupInterface items that a client assembles into lookup trees through
 * ParentId links, either for a chosen set of stock kinds or for the active accounts of one cash
 * desk. GetInterfaceTree loads every item of the requested kinds through LookupInterfaceAccessor
 * and groups them by LookupType. It then creates a synthetic folder per kind and hangs items whose
 * parent lies outside their group onto that folder. The cash desk path reloads the desk deeply if
 * needed and creates fixed folders. It maps each active account to an interface item, using
 * GetCashDeskConfigTree as an in-memory index before querying the database, and finally removes
 * folders left without children. The class also resolves localized category names and exposes a
 * lazily created shared instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Properties;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ItfClasses;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.ServicePoints;
using BLToolkit.Data;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Access
{

    /// <summary>
    /// Реализует создание деревьев интерфейсов справочников касс
    /// по указанным типам
    /// </summary>
    public abstract class LookupInterfaceManager
    {

        #region ckeckpoint-1

        public virtual List<LookupInterface> GetFullGoodsTree()
        {
            // Folders appear in the result in the order of this array, because GetInterfaceTree
            // walks stockNames in order.
            return GetInterfaceTree(new[] { StockName.CountGood, StockName.Abonement, StockName.TicketType, StockName.Facility, StockName.Resource });
        }

        #endregion



        #region common

        public virtual List<LookupInterface> GetFoolGoodsAndMoneyTree()
        {
            return GetInterfaceTree(new[] {
                StockName.CountGood, StockName.Abonement, StockName.TicketType, StockName.Resource, StockName.Facility,
                StockName.Money });
        }

        public virtual List<LookupInterface> GetGoodsTree()
        {
            return GetInterfaceTree(new[] { StockName.CountGood, StockName.Abonement, StockName.TicketType, StockName.Facility, StockName.Inventory, StockName.PaidZoneVisit,
                                    StockName.Resource, StockName.Currency });
        }

        public virtual List<LookupInterface> GetResourceTree()
        {
            return GetInterfaceTree(new[] { StockName.Resource });
        }

        public virtual List<LookupInterface> GetFacilitiesTree()
        {
            // Uses the single-kind overload, which wraps the name in a one-element array.
            return GetInterfaceTree(StockName.Facility);
        }


        public virtual List<LookupInterface> GetAbonementAndCountTicketTree()
        {
            return GetInterfaceTree(new[] { StockName.Abonement, StockName.TicketType });
        }

        public virtual List<LookupInterface> GetDiscountTariffTree()
        {
            return GetInterfaceTree(new[] { StockName.CountGood, StockName.Abonement, StockName.TicketType, StockName.Inventory, StockName.Facility,
                                    StockName.PaidZoneVisit, StockName.Resource });
        }

        public virtual List<LookupInterface> GetCashDeskConfigTree()
        {
            // Besides serving cash desk configuration, this list is the in-memory index
            // BuildAccountStocksTree uses to resolve accounts by stock id, so changing these kinds
            // changes which accounts resolve without an extra database query.
            return GetInterfaceTree(new[] { StockName.CountGood, StockName.Abonement, StockName.TicketType, StockName.PaidZoneVisit, StockName.Facility,
                                    StockName.Currency, StockName.Discount, StockName.Bonus, StockName.DTPOperationCategory });
        }


        public virtual List<LookupInterface> GetCheckpointConfigTree()
        {
            return GetInterfaceTree(new[] { StockName.Facility, StockName.PaidZoneVisit, StockName.Currency, StockName.Abonement, StockName.TicketType,
                                    StockName.Bonus, StockName.Discount });
        }

        public virtual List<LookupInterface> GetProcatServiceConfigTree()
        {
            return GetInterfaceTree(new[] {
                StockName.Inventory, StockName.Currency, StockName.Discount, StockName.Bonus, StockName.Abonement,
                StockName.MuseumProgram });
        }

        #endregion

        /// <summary>
        /// Получает технологическое дерево для кассы
        /// </summary>
        /// <param name="cashDesk">касса для которой необходимо построить дерево</param>
        public virtual List<LookupInterface> GetCashDeskTree(CashDesk cashDesk)
        {
            // Defaults to a tree without the currency folder or money accounts.
            return this.GetCashDeskTree(cashDesk, false);
        }

        /// <summary>
        /// Получает технологическое дерево для кассы
        /// </summary>
        /// <param name="cashDesk">касса для которой необходимо построить дерево</param>
        /// <param name="withCurrency">признак необходимости валюты добавлять в дерево</param>
        public virtual List<LookupInterface> GetCashDeskTree(CashDesk cashDesk, bool withCurrency)
        {
            // Uses the desk's own Id for the cashDeskId argument.
            return this.GetCashDeskTree(cashDesk, cashDesk.Id, withCurrency);
        }

        /// <summary>
        /// Получает технологическое дерево для кассы
        /// </summary>
        /// <param name="cashDesk">касса для которой необходимо построить дерево</param>
        /// <param name="cashDeskId">идентификатор кассы для расчёта активных счетов</param>
        /// <param name="withCurrency">признак необходимости валюты добавлять в дерево</param>
        public virtual List<LookupInterface> GetCashDeskTree(CashDesk cashDesk, int cashDeskId, bool withCurrency)
        {
            // The DbManager lives only for this call and is disposed when the tree has been built.
            using (var db = new DbManager())
            {
                return GetCashDeskTree(db, cashDesk, cashDeskId, withCurrency);
            }
        }

        /// <summary>
        /// The BLToolkit Cache aspect asks for results to be kept for up to ten minutes; it applies
        /// to virtual methods of instances built by TypeAccessor, as Instance builds them.
        /// </summary>
        [Cache(MaxMinutes = 10)]
        public virtual List<LookupInterface> GetCashDeskTree(DbManager db, CashDesk cashDesk, int cashDeskId, bool withCurrency)
        {
            if (cashDesk == null)
            {
                throw new ArgumentNullException("cashDesk");
            }

            // A desk that is not deep-loaded may lack its AccountStocks, so it is re-read by key
            // on the same connection before the tree is built.
            if (cashDesk.LoadState != StockLoadState.Deep)
            {
                cashDesk = DataAccessor.CreateInstance<CashDeskAccessor>(db).SelectByKey(cashDesk.Id);
            }

            // The returned list holds folders and items but not the root, whose Id 0 is referenced
            // only as ParentId.
            List<LookupInterface> result = this.BuildAccountStocksTree(db, cashDesk.AccountStocks, withCurrency);

            // Left join of folders to the items whose ParentId equals the folder Id; a folder with
            // no match gets p == null and is selected. For example, if no active account resolves
            // under the lockers folder, that folder is selected and removed, so the client never
            // sees an empty category.
            var folders = from f in result
                          where f.IsFolder
                          join p in result on f.Id equals p.ParentId into ps
                          from p in ps.DefaultIfEmpty()
                          where p == null
                          select f;

            // ToList materialises the lazy query first, because removing from result while the
            // query is still enumerating result would invalidate the enumeration.
            foreach (LookupInterface folder in folders.ToList())
            {
                result.Remove(folder);
            }

            return result;
        }

        private List<LookupInterface> BuildAccountStocksTree(DbManager db, IList<AccountStock> accountStocks, bool withCurrency)
        {
            // Builds fixed top-level folders, then adds each active account's interface item (and
            // its parent item, if any) under the folder chosen by the account's StockType.
            var lis = new List<LookupInterface>();
            LookupInterface root = CreateRoot();
            root.ViewString = string.Empty;

            LookupInterface countGoodFolder = CreateFolder(root, StockName.CountGood);
            lis.Add(countGoodFolder);
            LookupInterface abonementFolder = CreateFolder(root, StockName.Abonement);
            lis.Add(abonementFolder);
            LookupInterface countTicketFolder = CreateFolder(root, StockName.TicketType);
            lis.Add(countTicketFolder);

            // Resource and locker time accounts share the ResourceTime type and are split between
            // this folder and the locker folder further below.
            LookupInterface resourceFolder = CreateFolder(root, StockName.Resource);
            lis.Add(resourceFolder);

            LookupInterface lockerVisitFolder = CreateFolder(root, StockName.Locker);
            lis.Add(lockerVisitFolder);

            LookupInterface facilityCategoryFolder = CreateFolder(root, StockName.FacilityCategory);
            lis.Add(facilityCategoryFolder);

            LookupInterface paidZoneVisitFolder = CreateFolder(root, StockName.PaidZoneVisit);
            lis.Add(paidZoneVisitFolder);

            LookupInterface dtpOperationCategoryFolder = CreateFolder(root, StockName.DTPOperationCategory);
            lis.Add(dtpOperationCategoryFolder);

            LookupInterfaceAccessor lookupInterfaceAccessor
                = DataAccessor.CreateInstance<LookupInterfaceAccessor>(db);

            // The currency folder is always created so the switch can reference it, but it is only
            // put in the list when withCurrency is set.
            LookupInterface moneyCategoryFolder = CreateFolder(root, StockName.Currency);
            if (withCurrency)
            {
                lis.Add(moneyCategoryFolder);
            }

            // построим интерфейс для новых счетов
            List<LookupInterface> lookupInterfaces = this.GetCashDeskConfigTree();
            // ToDictionary throws if two items in the configuration tree share an Id; the map lets
            // LoadAccountStocks find an item's parent without a database query.
            Dictionary<int, LookupInterface> idKey = lookupInterfaces.ToDictionary(a => a.Id);
            // Only non-folder items carry a Stock, and the index is built over those alone.
            IEnumerable<LookupInterface> standLookupInterfaces = lookupInterfaces.Where(a => !a.IsFolder);
            var stockKey = new Dictionary<int, LookupInterface>();

            foreach (LookupInterface i in standLookupInterfaces)
            {
                // Keyed by the item's Stock Id, which LoadAccountStocks later matches against an
                // account's category Id; if two items share a stock id, the last one wins.
                int id = i.Stock.Id;
                lock (this._syncRoot)
                {
                    stockKey[id] = i;
                }
            }

            // The activity accessor is used to skip facility-category and paid-zone accounts whose
            // category has no activity.
            var acSt = StockDataAccess<Activity, ActivityAccessor>.CreateInstance();

            // по всем счетам выполним заполнение интерфейса касс
            foreach (AccountStock accountStock in accountStocks)
            {
                // Inactive accounts are left out of the tree entirely.
                if (!accountStock.IsActive)
                {
                    continue;
                }

                // Account types without a case here are ignored and contribute nothing to the
                // tree.
                switch (accountStock.StockType)
                {
                    case StockName.CountGoodNominalValue:
                        LoadAccountStocks(lis, countGoodFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.AbonementResourceValue:
                        LoadAccountStocks(lis, abonementFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.TicketNominalValue:
                        LoadAccountStocks(lis, countTicketFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.ResourceTime:
                        // A ResourceTime account whose Resource is a LockerType goes to the
                        // lockers folder; any other resource goes to the resource folder.
                        LoadAccountStocks(lis, ((ResourceTime)accountStock).Resource is LockerType ? lockerVisitFolder : resourceFolder,
                                               accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.Money:
                        // Without withCurrency, money accounts are dropped, consistent with the
                        // currency folder not being in the list.
                        if (!withCurrency)
                        {
                            break;
                        }

                        LoadAccountStocks(lis, moneyCategoryFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.FacilityCategory:
                        // The continue skips this account when no activity exists for its category
                        // id.
                        if (!acSt.ExcistsForGood(db, accountStock.StockCategory.Id))
                        {
                            continue;
                        }

                        LoadAccountStocks(lis, facilityCategoryFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.PaidZoneOpenTime:
                        if (!acSt.ExcistsForGood(db, accountStock.StockCategory.Id))
                        {
                            continue;
                        }

                        LoadAccountStocks(lis, paidZoneVisitFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                    case StockName.CashAccountOperationReason:
                        LoadAccountStocks(lis, dtpOperationCategoryFolder, accountStock, lookupInterfaceAccessor, idKey, stockKey);
                        break;
                }
            }

            return lis;
        }

        /// <summary>
        /// Отдельный метод для загрузки счетов по кассе.
        /// У кассы могут быть две одинаковые группы с разными дочерними объектами
        /// </summary>
        /// <param name="list">Дерево объектов куда добавляются элементы</param>
        /// <param name="folder">папка верхнего уровня в которую добавляется объект</param>
        /// <param name="accountStock">Счёт для добавления</param>
        private static void LoadAccountStocks(
            List<LookupInterface> list,
            LookupInterface folder,
            AccountStock accountStock,
            LookupInterfaceAccessor lookupInterfaceAccessor,
            Dictionary<int, LookupInterface> idKey,
            Dictionary<int, LookupInterface> stockKey)
        {
            // The account's category is the primary property that identifies which interface item
            // represents the account.
            Category primaryProperty = accountStock.StockCategory;

            if (primaryProperty == null)
            {
                // A missing category is treated as invalid data rather than skipped, so one bad
                // account aborts building the whole tree.
                throw new ArgumentOutOfRangeException("Первичное свойство счета не найдено");
            }

            // определим тип первичного разреза
            StockName accountStockTypeName = MapDataDictionary.GetStockName(primaryProperty.GetType());

            // Categories whose type MapDataDictionary cannot map to a StockName also abort the
            // build, because the database lookup below needs the type.
            if (accountStockTypeName == StockName.Undefined)
            {
                throw new ArgumentOutOfRangeException(
                    "Тип первичного свойства счета не найден");
            }

            LookupInterface area;
            // The in-memory index from the configuration tree is tried first; the database is
            // queried only for categories not found there.
            stockKey.TryGetValue(primaryProperty.Id, out area);
            if (area == null)
            {
                area = lookupInterfaceAccessor.SelectByStockIdAndType(primaryProperty.Id, accountStockTypeName);
            }

            // If no interface item exists for the category, the account is silently left out.
            if (area == null)
            {
                return;
            }

            // The item now carries the account instead of its original stock, so a selected tree
            // node leads to the account itself.
            area.Stock = accountStock;

            // Найдем родительский объект
            LookupInterface parent;
            // The parent is looked up in the configuration tree first; a database read happens
            // only for a nonzero ParentId not found there, because 0 means the root.
            idKey.TryGetValue(area.ParentId, out parent);
            if (parent == null && area.ParentId != 0)
            {
                parent = lookupInterfaceAccessor.SelectByKey(area.ParentId);
            }
            // With a parent, the tree is flattened to two levels: the parent is re-hung directly
            // under the top folder, whatever its own ancestors were, and the item under the
            // parent.
            if (parent != null)
            {
                parent.ParentId = folder.Id;
                area.ParentId = parent.Id;
                list.Add(area);
                // The parent is added only once, so several accounts that share a parent group end
                // up under a single node.
                if (list.FirstOrDefault(a => a.Id == parent.Id) == null)
                {
                    list.Add(parent);
                }
            }
            else
            {
                // Items without a parent item are attached straight to the top folder.
                area.ParentId = folder.Id;
                list.Add(area);
            }
        }

        public List<LookupInterface> GetLookupInterfaces(IList stocks)
        {
            // Defaults repair to true when loading the items.
            return this.GetLookupInterfaces(stocks, true);
        }

        public List<LookupInterface> GetLookupInterfaces(IList stocks, bool repair)
        {
            // The stock kind comes from the element type of the list, so all elements are expected
            // to be of one Stock type.
            StockName stockType = MapDictionary.GetStockName(TypeHelper.GetListItemType(stocks));

            List<LookupInterface> all =
                DataAccessor.CreateInstance<LookupInterfaceAccessor>().SelectAll(repair, new[] { stockType });

            // With no list to filter by, every item of the kind is returned unfiltered.
            if (stocks == null)
            {
                return all;
            }

            var result = new List<LookupInterface>(stocks.Count + 10);
            // Used only as a set of stock ids; the stored value 1 is never read, and duplicate
            // stocks collapse to one key.
            var idKey = new Dictionary<int, int>(stocks.Count);

            for (int s = 0; s < stocks.Count; s++)
            {
                idKey[((Stock)stocks[s]).Id] = 1;
            }

            for (int i = 0; i < all.Count; i++)
            {
                LookupInterface li = all[i];
                // Folders are always kept so the filtered items still have their containers; other
                // items are kept only if their stock is in the given list.
                if (li.IsFolder || idKey.ContainsKey(li.Stock.Id))
                {
                    result.Add(li);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the category's own Name as the fallback and delegates the lookup by the category's
        /// Id and StockType.
        /// </summary>
        public static string GetLocalizedOrDefaultName(Category category, System.Globalization.CultureInfo cultureInfo)
        {
            string defaultName = category.Name;

            // если культура не задана, то вернем имя по умолчанию
            if (cultureInfo == null)
            {
                return defaultName;
            }

            //ищем соответсвтующий разрез учета
            return LocalizedOrDefaultName(category.Id, category.StockType, defaultName, cultureInfo);
        }

        /// <summary>
        /// Each missing step (no culture, no interface item, no extended data, no entry for the
        /// culture) falls back to defaultName, so a non-null defaultName means a non-null result
        /// unless an entry's Text is null.
        /// </summary>
        public static string LocalizedOrDefaultName(int categoryId, StockName stockType, string defaultName, System.Globalization.CultureInfo cultureInfo)
        {
            // если культура не задана, то вернем имя по умолчанию
            if (cultureInfo == null)
            {
                return defaultName;
            }

            //ищем соответсвтующий разрез учета
            LookupInterface lookupInterface = DataAccessor.CreateInstance<LookupInterfaceAccessor>()
                                                          .SelectByStockIdAndType(categoryId, stockType);

            // Localized names live in the interface item's ExtendedData, so an item without it has
            // only the default name.
            if (lookupInterface == null || lookupInterface.ExtendedData == null)
            {
                return defaultName;
            }



            // выберем из его списка имений нужною культуру
            LocaleEntry localeEntry = lookupInterface.ExtendedData.Names.GetText(cultureInfo);

            if (localeEntry == null)
            {
                return defaultName;
            }

            return localeEntry.Text;
        }

        #region Кэширование

        /// <summary>
        /// Lock object taken while filling the stock index in BuildAccountStocksTree.
        /// </summary>
        private readonly object _syncRoot = new object();

        #endregion

        #region Work with instance

        private static LookupInterfaceManager _instance;

        /// <summary>
        /// Current <see cref="LookupInterfaceManager"/> instance.
        /// </summary>
        public static LookupInterfaceManager Instance
        {
            // Created on first access through TypeAccessor.CreateInstanceEx, which can instantiate
            // this abstract class by generating a concrete type; later calls return the stored
            // instance.
            get { return _instance ?? (_instance = TypeAccessor.CreateInstanceEx<LookupInterfaceManager>()); }
        }
        #endregion


        #region Resources

        /// <summary>
        /// Gets the <see cref="StockName"/> description.
        /// </summary>
        /// <param name="name">The <see cref="StockName"/>.</param>
        /// <returns>The description.</returns>
        public static string GetFolderName(StockName name)
        {
            // Several related StockNames share one caption; for example Money and Currency both
            // yield the deposit caption, and Resource, Monitor and ResourceTime all yield the
            // instructors caption.
            switch (name)
            {
                case StockName.Money:
                case StockName.Currency:
                    return Resources.LookupInterfaceManager_GetFolderName_Deposit;
                case StockName.AbonementCategory:
                case StockName.Abonement:
                case StockName.AbonementResourceValue:
                    return Resources.LookupInterfaceManager_GetFolderName_Abonements;
                case StockName.Ticket:
                case StockName.TicketType:
                case StockName.TicketNominalValue:
                    return Resources.LookupInterfaceManager_GetFolderName_Tickets;
                case StockName.CountGoodNominalValue:
                case StockName.CountGood:
                    return Resources.LookupInterfaceManager_GetFolderName_CountGoods;
                case StockName.FacilityCategory:
                case StockName.Facility:
                    return Resources.LookupInterfaceManager_GetFolderName_Facility;
                case StockName.InventoryCategory:
                case StockName.Inventory:
                case StockName.InventoryMeasureUnitReference:
                    return Resources.LookupInterfaceManager_GetFolderName_Inventory;
                case StockName.Discount:
                case StockName.DiscountType:
                    return Resources.LookupInterfaceManager_GetFolderName_Discount;
                case StockName.Bonus:
                case StockName.BonusType:
                    return Resources.LookupInterfaceManager_GetFolderName_Bonus;
                case StockName.PaidZoneOpenTime:
                case StockName.PaidZoneClosedTime:
                case StockName.PaidZoneVisit:
                    return Resources.LookupInterfaceManager_GetFolderName_PaidZone;
                case StockName.Resource:
                case StockName.Monitor:
                case StockName.ResourceTime:
                    return Resources.LookupInterfaceManager_GetFolderName_Instructors;
                case StockName.Locker:
                case StockName.LockerType:
                    return Resources.LookupInterfaceManager_GetFolderName_Lockers;
                case StockName.TicketTax:
                case StockName.TicketCategory:
                case StockName.Ticket2:
                    return Resources.LookupInterfaceManager_GetFolderName_Card;
                case StockName.CommonMuseumGood:
                case StockName.MuseumProgram:
                    return Resources.LookupInterfaceManager_GetFolderName_Packet;
                default:
                    // Names without an explicit caption fall back to the enum's localized text.
                    return LocalizedEnumConverter.EnumToString(name);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// The root has Id 0 and is never added to a result list; it exists so that folders can
        /// take its Id as their ParentId.
        /// </summary>
        private static LookupInterface CreateRoot()
        {
            LookupInterface root = Stock.CreateInstance<LookupInterface>();
            root.SetId(0);
            root.IsFolder = true;
            root.ViewString = string.Empty;
            return root;
        }

        /// <summary>
        /// The folder Id is the negated enum value of the kind, which gives each kind its own
        /// folder Id; for example a kind with enum value 5 gets folder Id -5, and its parent is the
        /// root, Id 0.
        /// </summary>
        private static LookupInterface CreateFolder(LookupInterface root, StockName name)
        {
            LookupInterface item = Stock.CreateInstance<LookupInterface>();
            item.SetId(-(int)name);
            item.ParentId = root.Id;
            item.IsFolder = true;
            item.LookupType = name;
            item.ViewString = GetFolderName(name);
            return item;
        }

        #endregion

        #region Access

        /// <summary>
        /// Gets the lookup interface.
        /// </summary>
        /// <param name="stockNames">The <see cref="StockName"/>s.</param>
        /// <returns>The <see cref="LookupInterface"/>s.</returns>
        public virtual List<LookupInterface> GetInterfaceTree(StockName[] stockNames)
        {
            // Loads all items of the given kinds at once and emits, per requested kind, a folder
            // followed by that kind's items.
            List<LookupInterface> result = new List<LookupInterface>();

            LookupInterface root = CreateRoot();
            using (DbManager db = new DbManager())
            {
                List<LookupInterface> all =
                    DataAccessor.CreateInstance<LookupInterfaceAccessor>().SelectAll(db, stockNames);

                // With nothing loaded, the result is empty and not even folders are returned.
                if (all.Count == 0)
                {
                    return result;
                }

                // Capacity covers every loaded item plus one folder per requested kind.
                result.Capacity = all.Count + stockNames.Length;
                Dictionary<StockName, Dictionary<int, LookupInterface>> dictionary =
                    new Dictionary<StockName, Dictionary<int, LookupInterface>>(stockNames.Length);

                // Items are grouped by LookupType and then by Id, so parent lookups below stay
                // within one kind; Add throws if a kind holds two items with the same Id.
                foreach (LookupInterface li in all)
                {
                    Dictionary<int, LookupInterface> types;
                    if (!dictionary.TryGetValue(li.LookupType, out types))
                    {
                        types = new Dictionary<int, LookupInterface>();
                        dictionary.Add(li.LookupType, types);
                    }

                    types.Add(li.Id, li);
                }

                // A folder is emitted only for a kind that has items, so kinds with no data leave
                // no empty folder.
                foreach (StockName name in stockNames)
                {

                    LookupInterface folder = CreateFolder(root, name);
                    Dictionary<int, LookupInterface> folderItems;

                    if (dictionary.TryGetValue(name, out folderItems))
                    {
                        result.Add(folder);

                        foreach (KeyValuePair<int, LookupInterface> kvp in folderItems)
                        {
                            // Items whose parent is not in the same kind's group are attached to
                            // the synthetic folder, while nested items keep their links. For
                            // example, an item with ParentId 3, where 3 is in the group, stays
                            // under 3; one with ParentId 0 moves under the folder.
                            if (!folderItems.ContainsKey(kvp.Value.ParentId))
                            {
                                kvp.Value.ParentId = folder.Id;
                            }

                            // Items follow their folder in dictionary enumeration order, not in
                            // parent-before-child order, so consumers must build the hierarchy
                            // from ParentId.
                            result.Add(kvp.Value);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the lookup interface tree for a single <see cref="StockName"/>.
        /// </summary>
        public virtual List<LookupInterface> GetInterfaceTree(StockName stockName)
        {
            // Convenience overload that passes a one-element array to the array version.
            return this.GetInterfaceTree(new[] { stockName });
        }
        #endregion
    }
}
