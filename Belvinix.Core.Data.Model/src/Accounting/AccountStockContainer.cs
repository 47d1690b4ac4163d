using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Типизированный контейнер для AccountStock
    /// </summary>
    public sealed class AccountStockContainer : StockList<AccountStock>,
        ICollection<AccountStock>, IEnumerable<AccountStock>, IEnumerable
    {
        /// <summary>
        /// The base constructor is passed true; its meaning is defined in StockList. Parent must be
        /// set before any item is added, because OnAdd and AddRange read Parent.IsInMapping.
        /// </summary>
        public AccountStockContainer(ParentStockBase parent) : base(true)
        {
            NotifyChanges = true;
            Parent = parent;
        }

        /// <summary>
        /// Владелец коллекции
        /// </summary>
        public ParentStockBase Parent
        {
            get;
            private set;
        }
        /// <summary>
        /// Получение стока по счетной сущности стока
        /// </summary>
        /// <param name="stockInfo">Счетная сущность стока</param>
        /// <returns>Найденый сток, если его нет то NULL</returns>
        public AccountStock this[AccountStockBase stockInfo]
        {
            get
            {
                // Fast path through the id index; for an uncommitted stockInfo (Id 0) Get would return
                // the first uncommitted AccountStock, not necessarily this one, so it goes straight
                // to the Equals scan, which is also the fallback.
                AccountStock res = stockInfo.Id != 0 ? Get<AccountStock>(stockInfo.Id) : null;
                return res != null ? res : this.FirstOrDefault(stock => stock.Equals(stockInfo));
            }
        }
        protected override void OnAdd(object value)
        {
            // While the owner is being mapped, adds raise no OnListAddRemove event and do not
            // touch the id index; Get rebuilds the index later when its count no longer matches.
            if (!Parent.IsInMapping)
            {
                AccountStock accStock = (AccountStock)value;
                if(OnListAddRemove != null)
                    OnListAddRemove(this, accStock, ListChangedType.ItemAdded);
                // Uncommitted stocks share Id 0, so only committed ones go into the index to avoid
                // collisions on that key.
                if (accStock.IsCommitted)
                    lock (_idIndex)
                        _idIndex[accStock.Id] = accStock;
            }
            

            base.OnAdd(value);
        }
        protected override void OnRemove(object value)
        {
            AccountStock accStock = (AccountStock)value;

            // The event fires before removal, so handlers still see the item in the list.
            if (OnListAddRemove != null)
                OnListAddRemove(this, accStock, ListChangedType.ItemDeleted);
            lock (_idIndex)
                if (_idIndex.ContainsKey(accStock.Id))
                    _idIndex.Remove(accStock.Id);

            base.OnRemove(value);
        }
        private readonly Dictionary<int, AccountStock> _idIndex = new Dictionary<int, AccountStock>();
        /// <summary>
        /// Проверяет содержит ли контейнер переданный объект
        /// </summary>
        /// <param name="item">Сток</param>
        /// <returns></returns>
        public override bool Contains(object item)
        {
            // Throws InvalidCastException if item is not an AccountStockBase.
            AccountStockBase accStock = (AccountStockBase)item;

            // Committed stocks are matched by Id through the indexer rather than by the base
            // Contains check.
            if (accStock.IsCommitted)
                return ContainsRight(accStock);

            return base.Contains(item);
        }

        private bool ContainsRight(AccountStockBase stockInfo)
        {
            return this[stockInfo] != null;
        }

        /// <summary>
        /// Найти первый сток по его типу
        /// </summary>
        /// <param name="stockName"></param>
        /// <remarks>Если стоков такого типа несколько, то возвращается сточок с меньшим Id</remarks>
        /// <returns>Сток или null , если стоков такого типа нет</returns>
        public AccountStock FindFirst(StockName stockName)
        {
            // Ordering by Id makes the result deterministic when several stocks share a type;
            // uncommitted stocks (Id 0) sort first.
            return this.OrderBy(a => a.Id).FirstOrDefault(a => a.StockType == stockName);
        }
        /// <summary>
        /// Найти первый сток по его типу подстоковой таблицы
        /// </summary>
        /// <typeparam name="T">Тип подстока</typeparam>
        /// <returns>Сток или null , если стоков такого типа нет</returns>
        /// <remarks>Если стоков такого типа несколько, то возвращается сточок с меньшим Id</remarks>
        public T FindFirst<T>()
            where T : AccountStock
        {
            return this.OfType<T>().OrderBy(a => a.Id).FirstOrDefault();
        }
        /// <summary>
        /// Найти все стоки по его типу подстоковой таблицы
        /// </summary>
        /// <typeparam name="T">Тип подстока</typeparam>
        /// <returns>Список стоков, пустой если стоков такого типа нет</returns>
        public List<T> FindAll<T>()
            where T: AccountStock
        {
            return this.OfType<T>().ToList();
        }

        /// <summary>
        /// Найти все стоки по его типу подстоковой таблицы
        /// </summary>
        /// <typeparam name="T">Тип подстока</typeparam>
        /// <returns>Список стоков, пустой если стоков такого типа нет</returns>
        public List<T> FindAll<T>(Func<T, bool> predicate)
            where T : AccountStock
        {
            return this.OfType<T>().Where(predicate).ToList();
        }

        internal delegate void ListAddRemoveHandler(AccountStockContainer sender, AccountStock accountStock, ListChangedType changedType);
        internal event ListAddRemoveHandler OnListAddRemove;

        /// <summary>
        /// Получение стока по Id
        /// </summary>
        /// <param name="id">Id стока</param>
        /// <remarks>Прямая маппинга используется только при рефиле стоков, касса в пути и при трансактинах для получения стоков по Id без прогрузки всех стоков. Этот метод использовать в прикладном коде напрямую нельзя</remarks>
        /// <returns>AccountStock</returns>
        public T Get<T>(int id)
            where T:AccountStock
        {
            // Id 0 means "not yet saved": returns the first uncommitted stock of type T, ignoring
            // the index.
            if (id == 0)
                return this.OfType<T>().FirstOrDefault(a => a.IsNotCommitted);

            lock (_idIndex)
            {
                // The index is rebuilt lazily whenever its size differs from the list, for example
                // after adds during mapping or uncommitted adds. Equal counts with different
                // contents are not detected.
                if (_idIndex.Count != Count)
                    RebuildIdIndex();

                AccountStock res;
                _idIndex.TryGetValue(id, out res);
                // A stock found under the id but not of type T yields null.
                return res as T;
            }
        }
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            // After accept or reject, ids and membership may have changed, so the index is rebuilt
            // from scratch.
            RebuildIdIndex();
        }

        public override void RejectChanges()
        {
            base.RejectChanges();
            RebuildIdIndex();
        }

        private void RebuildIdIndex()
        {
            lock (_idIndex)
            {
                _idIndex.Clear();
                for (int i = 0; i < Count; i++)
                {
                    AccountStock stock = this[i];
                    // Duplicate ids overwrite each other, so the later item wins; several
                    // uncommitted stocks collapse into one Id 0 entry.
                    _idIndex[stock.Id] = stock;
                }
            }
        }

        public override void AddRange(ICollection c)
        {
            // During mapping the overload with false is used instead of base.AddRange; the flag's
            // meaning is defined in StockList.
            if (Parent.IsInMapping)
            {
                AddRange(c, false);
                return;
            }
            base.AddRange(c);
        }
    }
}
