using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.TypeBuilder;
using BLToolkit.Mapping;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using BLToolkit.Reflection;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// IgnoreIEnumerable keeps BLToolkit from treating this entity as a collection when mapping.
    /// </summary>
    [IgnoreIEnumerable]
    public abstract class ParentStockBase : Stock, INamedEntity
    {
        private readonly AccountStockContainer _childs;

        /// <summary>
        /// Имя
        /// </summary>
        [DisplayName("Имя")]
        [MaxLength(100)]
        [Required]
        [MinValue(1)]
        [Trimmable]
        public abstract string Name { get; set; }

        protected ParentStockBase() {
            // The container needs this as its parent, so it is built before AccountStocks is
            // assigned; AcceptChanges then makes a new instance start clean.
            _childs = new AccountStockContainer(this);
            AccountStocks = _childs;
            AcceptChanges();
        } 

        /// <summary>
        /// Добавить уникальный сток. Если сток с таким Id уже существует , то возвращается null или файнал 
        /// </summary>
        /// <param name="stockToAdd">Сток для добавления</param>
        /// <param name="replaceIfExists">Заменить существующий сток, переданным</param>
        /// <returns>Если возвращается null, добавление не произошло</returns>
        public AccountStock AddUnique(AccountStock stockToAdd, bool replaceIfExists)
        {
            if(stockToAdd == null) return null;
            SuperAccount superAccount = null;
            SuperAccount so;
            // Only a SuperAccount or a ServicePoint (through its SuperAccount) is supported; any
            // other parent type throws NotSupportedException.
            if ((so = this as SuperAccount) != null)
                superAccount = so;

            ServicePoint sp;
            if((sp = this as ServicePoint) != null)
                superAccount = sp.SuperAccount;

            if(superAccount == null)
                throw new NotSupportedException();

            // The stock must already belong to the resolved super account; otherwise
            // ArgumentException.
            if(stockToAdd.Owner.Id != superAccount.Id)
                throw new ArgumentException(@"Неверный владелец стока", "stockToAdd");
            // Uniqueness is checked by Id, so unsaved stocks (Id 0) are rejected.
            if (stockToAdd.Id == 0)
                throw new NotSupportedException("Для соблюдения уникальность Id стока должен быть задан");

            int index = -1;
            // A linear scan is used instead of the id index, so uncommitted or mapping-time
            // entries are also seen.
            for (int i = 0; i < AccountStocks.Count; i++)
            {
                var item = AccountStocks[i];
                if (item != null && item.Id == stockToAdd.Id)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                AccountStocks.Add(stockToAdd);
                return stockToAdd;
            }
            
            if (replaceIfExists)
            {
                // Moving the existing stock to a throwaway account takes it out of this collection
                // through the Owner setter.
                SuperAccount tempAccount = SuperAccount.CreateInstance();
                AccountStocks[index].Owner = tempAccount;

                // Setting Owner on a SuperAccount adds the stock to that account's collection; a
                // ServicePoint's own list must be filled explicitly.
                stockToAdd.Owner = superAccount;
                if(this is ServicePoint)
                    AccountStocks.Add(stockToAdd);

                return stockToAdd;
            }
            // Without replacement the stock already present is returned, not stockToAdd.
            return AccountStocks[index];
        }

        public T AddUnique<T>(T stockToAdd, bool replaceIfExists) where T : AccountStock
        {
            // A null result passes through the cast unchanged.
            return (T) AddUnique((AccountStock)stockToAdd, replaceIfExists);
        }

        public void AddUnique(IEnumerable<AccountStock> stockSource, bool replaceIfExists)
        {
            foreach (var src in stockSource)
            {
                AddUnique(src, replaceIfExists);
            }
        }

        /// <summary>
        /// Получить элемент по индексу
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public AccountStock this[int i]
        {
            get
            {
                return AccountStocks[i];
            }
        }

        /// <summary>
        /// Грязный ли экземпляр
        /// </summary>
        /// <remarks>Есть ли изменения в его полях или в полях его дочерних (рекурсивно)</remarks>
        [MapIgnore]
        [Bindable(true)]
        public override bool IsDirty
        {
            get
            {
                // Dirty if any child stock changed, so the owner is saved along with its stocks.
                return base.IsDirty || _childs.IsDirty;
            }
        }

        /// <summary>
        /// Кеш Количества денег на счете
        /// </summary>
        [MapIgnore]
        public decimal MoneyAmount
        {
            get
            {
                Money money = Money;
                // A missing Money stock reads as zero, not null.
                return money != null ? money.Amount : decimal.Zero;
            }
        }

        /// <summary>
        /// Получить объект-сток Money "обычный"
        /// </summary>
        [MapIgnore]
        public Money Money
        {
            get { return FindFirst<Money>(); }
        }

        /// <summary>
        /// Кеш количества Бонусов- специальных электронных денег
        /// </summary>
        [MapIgnore]
        public decimal BonusAmount
        {
            get
            {
                var bonus = Bonus;
                return bonus != null ? bonus.Amount : decimal.Zero;
            }
        }
        /// <summary>
        /// Получить объект-сток Money бонусный
        /// </summary>
        [MapIgnore]
        public Bonus Bonus
        {
            get { return FindFirst<Bonus>(); }
        }

        public override void BeginMapping(InitContext initContext)
        {
            // Change notification is off while mapping and back on when mapping ends, so loading
            // does not look like user edits.
            _childs.NotifyChanges = false;
            base.BeginMapping(initContext);
        }

        public override void EndMapping(InitContext initContext)
        {
            _childs.NotifyChanges = true;
            base.EndMapping(initContext);
        }

        /// <summary>
        /// Коллекция вложенных стоковых объектов
        /// </summary>
        [Relation(Destination = typeof(AccountStock)), NoInstance]
        public abstract AccountStockContainer AccountStocks { get; protected set; }

        /// <summary>
        /// Находит AccountStock по его Id (быстрый и простой способ найти все данные о стоке)
        /// </summary>
        /// <param name="accountStockId">Id стока (не путать с accountStockClassId)</param>
        /// <returns>AccountStock или TAccountStock или null</returns>
        /// <remarks>Может вернуть null!!</remarks>
        [CanBeNull]
        public AccountStock FindAccountStock(int accountStockId)
        {
            return Find<AccountStock>(accountStockId);
        }

        /// <summary>
        /// Находит AccountStock по его Id (быстрый и простой способ найти все данные о стоке)
        /// </summary>
        /// <param name="accountStockId">Id стока (не путать с accountStockClassId)</param>
        /// <returns>AccountStock или TAccountStock или null</returns>
        /// <remarks>Может вернуть null!!</remarks>
        [CanBeNull]
        public T Find<T>(int accountStockId) where T : AccountStock
        {
            // Negative ids give null; 0 returns the first uncommitted stock (see Get).
            if (accountStockId < 0)
                return default(T);

            return AccountStocks.Get<T>(accountStockId);
        }

        /// <summary>
        /// Находит AccountStock по его типу
        /// </summary>
        /// <param name="stockNames">Массив типа AccountStock</param>
        /// <returns>Список AccountStock</returns>
        [NotNull]
        public List<AccountStock> FindAccountStocks(params StockName[] stockNames)
        {
            return Find<AccountStock>(stockNames);
        }
        /// <summary>
        /// Находит AccountStock по его типу
        /// </summary>
        /// <param name="stockNames">Массив типа AccountStock</param>
        /// <returns>Список AccountStock</returns>
        [NotNull]
        public List<T> Find<T>(params StockName[] stockNames) where T : AccountStock
        {
            List<T> result = new List<T>();
            foreach (StockName stockName in stockNames)
            {
                // Unknown ends the search: names after it are skipped and the matches found so far
                // are returned.
                if (stockName == StockName.Unknown)
                    return result;
                
                foreach (AccountStock a in AccountStocks)
                {
                    T c = a as T;
                    if (c != null && c.StockType == stockName) result.Add(c);
                } 
            }
            return result;
        }

        public decimal GetAmount<T>(Category primaryProperty, decimal defaultValue=0)
            where T : AccountStock
        {
            // Returns defaultValue when no stock of type T has this category.
            T stock = FindFirst<T>(primaryProperty);
            if (stock != null)
                return stock.Amount;
            return defaultValue;
        }

        public decimal GetAmount<T>(decimal defaultValue=0)
            where T : AccountStock
        {
            T stock = FindFirst<T>();
            return (stock != null)? stock.Amount : defaultValue;
        }

        /// <summary>
        /// Находит AccountStock по его типу подстока
        /// </summary>
        /// <returns>AccountStock или null</returns>
        [CanBeNull]
        public T FindFirst<T>() where T : AccountStock
        {
            return AccountStocks.FindFirst<T>();
        }

        /// <summary>
        /// Находит AccountStock по его типу AccountStock и PrimatyProperty
        /// </summary>
        /// <param name="primaryProperty">Тип AccountStock</param>
        /// <returns>AccountStock или null</returns>
        [CanBeNull]
        public T FindFirst<T>(Category primaryProperty)
            where T : AccountStock
        {
            return AccountStockHelper.FindAccountStockWithPrimaryProperty<T>(this, primaryProperty);
        }

        /// <summary>
        /// Находит AccountStock по его типу подстока
        /// </summary>
        /// <param name="name">Тип AccountStock</param>
        /// <returns>AccountStock или null</returns>
        [CanBeNull]
        public AccountStock FindFirst(StockName name)
        {
            return AccountStocks.FindFirst(name);
        }

        /// <summary>
        /// Находит AccountStock по его типу подстока
        /// </summary>
        /// <returns>Список AccountStock</returns>
        [NotNull]
        public List<T> FindAll<T>() where T : AccountStock
        {
            return AccountStocks.FindAll<T>();
        }

        /// <summary>
        /// Найти все стоки по его типу подстоковой таблицы
        /// </summary>
        /// <typeparam name="T">Тип подстока</typeparam>
        /// <returns>Список стоков, пустой если стоков такого типа нет</returns>
        public List<T> FindAll<T>(Func<T, bool> predicate)
            where T : AccountStock
        {
            return AccountStocks.FindAll(predicate);
        }
        /// <summary>
        /// Находит AccountStock по его типам подстока
        /// </summary>
        /// <param name="stockNames">Типы AccountStock </param>
        /// <returns>Список AccountStock</returns>
        [NotNull]
        public List<AccountStock> FindAll(params StockName[] stockNames)
        {
            var result = new List<AccountStock>();
            foreach (StockName stockName in stockNames)
            {
                // Same early stop on Unknown as in Find<T>.
                if (stockName == StockName.Unknown)
                    return result;

                foreach (AccountStock a in AccountStocks)
                {
                    if (a.StockType == stockName) result.Add(a);
                } 
            }
            return result;
        }
    }
}
