/*
 * Account entity that owns a collection of AccountStocks and optional personal data. The
 * constructor subscribes to additions to the list, so each added stock gets this account set as
 * its owner. FindJunk and RemoveJunk detect and drop stocks whose owner points elsewhere.
 * PersonalInfo and PersonalInfoId are kept in step in both directions. The setter and a
 * PropertyChanged subscription copy the object's Id into the key, and OnPropertyChanged detaches
 * the object when the key is changed to a different value. GetStocksFromSp merges a service
 * point's stocks into this account by Id, checking every pair before it changes anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Аккаунт
    /// </summary>
    [MapField("SuperAccountId", "Id"), MapField("Descr", "Name"), MapField("ClientCategoryId", "ClientCategory.Id"),
    DebuggerDisplay(DbgDisplayPrefix + " Load: {LoadState}")]
    public abstract class SuperAccount : ParentStockBase
    {
        /// <summary>
        /// Debugger text, combined with LoadState in the attribute.
        /// </summary>
        internal const string DbgDisplayPrefix = "SA {Type} #{Id} {Name}, Stocks: {AccountStocks.Count}.";
       
        /// <summary>
        /// Property name shared by the mapping attributes and the comparison in OnPropertyChanged,
        /// so a rename must keep them in step.
        /// </summary>
        internal const string PnPersonalInfoId = "PersonalInfoId";

        /// <summary>
        /// Тип аккаунта
        /// </summary>
        public abstract SuperAccountType Type { get; set; }

        /// <summary>
        /// Дата окончательного запрета регистрации
        /// </summary>
        [Parameter(2000, 1, 1)]
        public abstract DateTime CanRegister { get; set; }

        /// <summary>
        /// Дата окончательного запрета прохода (сеанс открывается)
        /// </summary>
        [Parameter(2000, 1, 1)]
        public abstract DateTime CanPass { get; set; }

        /// <summary>
        /// Счёт заблокирован.
        /// При блокировке все абонементы и карты деактивируются (невозможно приобрести/зарегистрировать и пройти),
        /// но остаётся возможность пополнения счёта.
        /// </summary>
        [Parameter(false)]
        public abstract bool IsBlocked { get; set; }

        public abstract string BlockReason { get; set; }

        /// <summary>
        /// Запрет возврата (после передачи денег клуб)
        /// </summary>
        [Parameter(false)]
        public abstract bool DenyReturn { get; set; }

#pragma warning disable 1591

        [Relation]
        [InstanceType(typeof(InstancedEditableValue<ClientCategory>))]
        public abstract ClientCategory ClientCategory { get; set; }

        public abstract string Inn { get; set; }

        public abstract string Address { get; set; }

        public abstract string ExternalId { get; set; }

        /// <summary>Идентификатор персональных данных</summary>
        [Nullable]
        public abstract int PersonalInfoId { get; set; }

        public abstract StockList<Agreements.Agreement> Agreements { get; set; }

        #region Is[x][y] stuff

        [Parameter(false)]
        public abstract bool IsStuff { get; set; }



        #endregion Is[x][y] stuff

#pragma warning restore 168

        protected SuperAccount() {
            // Subscribed in the constructor so that every stock added afterwards gets its owner
            // set.
            AccountStocks.OnListAddRemove += OnMyListChanged;

            // The constructor truncates LocalNow and starts LastTransactionTime equal to
            // RegisterTime.
            RegisterTime = DateTimeExtensions.LocalNow.Truncate(10000000L);
            LastTransactionTime = RegisterTime;
        }

        private void OnMyListChanged(AccountStockContainer sender, AccountStock accountstock, ListChangedType changedtype)
        {
            // Only additions are handled. Removing a stock does not reset its owner here.
            if (changedtype != ListChangedType.ItemAdded) return;

            bool wasChangedDummy;
            // The flag is required by the signature, and its value is not used.
            accountstock.SetOwnerInternal(this, out wasChangedDummy);
        }

        /// <summary>
        /// Holds the attached PersonalInfo object, while PersonalInfoId holds only its key.
        /// </summary>
        private PersonalInfo _pi;
        /// <summary>Дата регистрации</summary>
        [NonUpdatable(OnInsert = true, OnUpdate = true)]
        public virtual DateTime RegisterTime { get; protected set; }
        /// <summary>
        /// With both flags set, BLToolkit leaves this column out of the insert and update
        /// statements it generates.
        /// </summary>
        [NonUpdatable(OnInsert = true, OnUpdate = true)]
        public DateTime LastTransactionTime { get; set; }

        public bool DiscountCard { get; set; }
#pragma warning restore 1591

        /// <summary>
        /// Объект изменён?
        /// </summary>
        [MapIgnore, Bindable(true)]
        public override bool IsDirty
        {
            get
            {
                // The getter adds nothing to the base class; the override exists to carry the
                // MapIgnore and Bindable attributes.
                return base.IsDirty;
            }
        }


        #region PersonalInfo stuff

        /// <summary>Персональные данные счёта.</summary>
        [MapIgnore, CanBeNull, Association(CanBeNull = true, OtherKey = "Id", ThisKey = PnPersonalInfoId), Relation(PnPersonalInfoId, "AccountStockId")]
        public PersonalInfo PersonalInfo
        {
            get
            {
                return _pi;
            }

            set
            {
                // Assigning the same reference is a no-op, which avoids unsubscribing and
                // resubscribing the handler.
                if (value == _pi)
                    return;

                // Detaches the old object by unsubscribing and resetting its SuperAccountId to 0.
                if (_pi != null)
                {
                    _pi.PropertyChanged -= PersonalInfoIdChanged;
                    _pi.SuperAccountId = 0;
                }

                // _pi is assigned before PersonalInfoId. This way, when the key's change
                // notification reaches OnPropertyChanged, the key and the object's Id already
                // match and the object is not dropped again.
                _pi = value;

                if (_pi == null)
                {
                    PersonalInfoId = 0;
                }
                else
                {
                    PersonalInfoId = _pi.Id;
                    // Also links in the other direction. The subscription then lets later changes
                    // to the object's Id flow into PersonalInfoId.
                    _pi.SuperAccountId = Id;

                    _pi.PropertyChanged += PersonalInfoIdChanged; 
                }
            }
        }

        private void PersonalInfoIdChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the Id property is copied; other property changes on PersonalInfo
            // are ignored.
            if (e.PropertyName == PropNameId && PersonalInfo != null)
                PersonalInfoId = PersonalInfo.Id;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            // Setting PersonalInfoId to a value other than the attached object's Id drops the
            // stale object and keeps the newly assigned key.
            if (propertyName == PnPersonalInfoId && PersonalInfo != null && PersonalInfoId != PersonalInfo.Id)
            {
                // Saved because setting PersonalInfo to null resets PersonalInfoId to 0. For
                // example, if the attached Id is 5 and PersonalInfoId is set to 7, the object is
                // detached (key 0) and then 7 is written back. That second notification finds
                // PersonalInfo null, so the code does not recurse.
                var newPersonalInfoId = PersonalInfoId;
                PersonalInfo = null;
                PersonalInfoId = newPersonalInfoId;
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion PersonalInfo stuff

        public override bool Equals(object obj)
        {
            // Beyond base equality, only Type and the number of stocks are compared; the contents
            // of the stocks are not.
            if (!base.Equals(obj))
                return false;

            var cp = (SuperAccount)obj;        
            if (!Type.Equals(cp.Type)) return false;
            if (!AccountStocks.Count.Equals(cp.AccountStocks.Count)) return false;

            return true;
        }

        /// <summary>
        /// Вывод наименования вызванный ToString() класса
        /// </summary>
        public override string ToString()
        {
            string strText = null;
            // IsStuff matters only for Client accounts. For any other type than Client and
            // Organization, strText stays null and the result is a space followed by Name.
            switch (Type)
            {
                case SuperAccountType.Client:
                    strText = IsStuff ? Properties.Resources.SuperAccount_ToString_Stuff : Properties.Resources.SuperAccount_ToString_Client;
                    break;
                case SuperAccountType.Organization:
                    strText = Properties.Resources.SuperAccount_ToString_Org;
                    break;
            }
            return string.Format("{0} {1}", strText, Name);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = base.GetHashCode();
                // Mixes in the stock count, which Equals also compares, so adding or removing a
                // stock changes the hash code.
                hashCode = (hashCode * 397) ^ (AccountStocks != null ? AccountStocks.Count : 0);
                return hashCode;
            }
        }

        public List<AccountStock> FindJunk()
        {
            // A stock is junk when its Owner does not compare equal to this account.
            return AccountStocks.Where((AccountStock cur) => cur.Owner != this).ToList();
        }

        public List<AccountStock> RemoveJunk()
        {
            // The list is built first so the removals do not change AccountStocks while it is
            // being enumerated.
            List<AccountStock> junk = FindJunk();
            foreach (AccountStock elt in junk)
            {
                AccountStocks.Remove(elt);
            }

            return junk;
        }

        public static SuperAccount CreateInstance()
        {
            return CreateInstance<SuperAccount>();
        }

        /// <summary>
        /// Выбрать акутальные права аккаунта.
        /// </summary>
        /// <param name="withBookings">Включать брони или нет.</param>
        /// <returns>Акутальные права аккаунта.</returns>
        public IEnumerable<AccountStock> GetActiveRights(bool withBookings = false)
        {
            // The query is lazy. A stock qualifies when IsActiveEx is true and either it is
            // ITimeable with a TimablePayMean category, or withBookings is true and it is a
            // booking stock. Since && binds tighter than ||, an active booking stock counts only
            // when withBookings is true.
            return AccountStocks.OfType<AccountStock>().Where(t => 
                t.IsActiveEx 
                && (t is ITimeable 
                    && t.StockCategory is TimablePayMean
                    || (withBookings && (t is PlaceBooking.BookingAccountStock))));
        }


        /// <summary>
        /// Частичное обновление владельца.
        /// </summary>
        public void GetStocksFromSp(ServicePoint sp)
        {
            if (sp == null)
                { throw new ArgumentNullException("sp"); }
            // The service point must belong to this account, compared by Id.
            if (sp.SuperAccount.Id != Id)
                { throw new ArgumentException("Неверный владелец точки обслуживания ", "sp"); }
            if (sp.AccountStocks.Count == 0)
                return;

            var existsStocks = new List<AccountStock>(sp.AccountStocks.Count);
            var spStocks     = new List<AccountStock>(sp.AccountStocks.Count);

            foreach (var stock in sp.AccountStocks)
            {
                if (stock == null)
                    { throw new InvalidOperationException(string.Format("Null у точки обслуживания {0}({1})", Id, Name)); }

                // Looks for this account's stock with the same Id, and gets null when the service
                // point's stock is new to this account.
                var find = Find<AccountStock>(stock.Id);
                if (find != null 
                    && find.GetType() != stock.GetType())
                {
                    throw new InvalidOperationException(string.Format(
                        "Стоки точки обслуживания и её организации с id {0} имеют разные типы - {1} и {2} соответственно",
                        find.Id,
                        find.GetType().FullName,
                        stock.GetType().FullName));
                }
                // The same instance is already in place, so there is nothing to merge.
                if (find == stock) { continue; }
                existsStocks.Add(find);
                spStocks    .Add(stock);
            }

            // The second pass runs only after every pair has passed the checks in the first pass,
            // so a type mismatch throws before AccountStocks is changed. Pairs are matched by
            // index between the two lists.
            for (int i = 0; i < existsStocks.Count; i++)
            {
                var cur = existsStocks[i];
                var newStock = spStocks[i];

                if (newStock == null)
                    { throw new InvalidOperationException("ServicePoint.GetStocksFromSA 1"); }


                if (cur == null)
                {
                    // Appending raises ItemAdded, so OnMyListChanged makes this account the owner
                    // of the new stock.
                    AccountStocks.Add(newStock);
                }
                else
                {
                    if (cur.Id != newStock.Id)
                        { throw new InvalidOperationException("ServicePoint.GetStocksFromSA 2"); }
                    var index = AccountStocks.IndexOf(cur);
                    // Replaces the existing stock at its current position, so the order of
                    // AccountStocks is kept.
                    AccountStocks[index] = newStock;
                }
            }
        }

        [MapIgnore]
        public bool IsOrganization
        {
            get
            {
                return Type == SuperAccountType.Organization;
            }
        }

        [MapIgnore]
        public bool IsClient
        {
            get
            {
                return Type == SuperAccountType.Client;
            }
        }

        [MapIgnore]
        public bool IsOperatable
        {
            get
            {
                // Staff accounts are operatable whatever their Type.
                return IsClient || IsStuff;
            }
        }

        [MapIgnore]
        public string ClientFriendlyName
        {
            get
            {
                string clientOnlyDescr = null;
                var pi = PersonalInfo;
                if (pi != null)
                {
                    // Initials are built from the first characters of the first and second names,
                    // uppercased, each followed by a period. For example, a last name L with first
                    // name "a" and second name "b" gives "L A.B.". Trim removes the space when the
                    // last name is empty.
                    string firstNameChar = (string.IsNullOrEmpty(pi.FirstName)) ? "" : pi.FirstName[0] + ".";
                    string secondNameChar = (string.IsNullOrEmpty(pi.SecondName)) ? "" : pi.SecondName[0] + ".";
                    firstNameChar = firstNameChar.ToUpper();
                    secondNameChar = secondNameChar.ToUpper();
                    clientOnlyDescr = string.Format("{0} {1}{2}", pi.LastName, firstNameChar, secondNameChar).Trim();
                }
                // With no usable personal data, a client is shown as "№ " plus its Id, and any
                // other account by Name.
                var descr = string.IsNullOrEmpty(clientOnlyDescr)
                    ? (IsClient) 
                        ? "№ " + Id 
                        : Name 
                    : clientOnlyDescr;
                return descr;
            }
        }

        [MapIgnore]
        public bool IsVip
        {
            get
            {
                if (PersonalInfo == null)
                    return false;

                return PersonalInfo.IsVip;
            }
        }

        /// <summary>
        /// Карты, привязанные к аккаунту (с суммами оставшихся залогов).
        /// </summary>
        public IEnumerable<Tuple<Card, decimal>> GetPledgeCards()
        {
            // Non-operatable accounts get a shared static empty list instead of a new one.
            if (!IsOperatable) return _emptyPledgeCards;

            // Collects unreturned pledge details whose target is a Card, paired with the pledged
            // amount, and builds the list at once.
            return FindAll<MoneyPledge>()
                .SelectMany(a => a.Details)
                    .Where(a => !a.IsReturned && a.StoredTarget is Card)
                    .Select(a => new Tuple<Card, decimal>((Card)a.StoredTarget, a.Amount))
                    .ToList();
        }

        static readonly IEnumerable<Tuple<Card, decimal>> _emptyPledgeCards = new List<Tuple<Card, decimal>>();
    }

    /// <summary>
    /// Для UI. Свойства, лчто могу содзаться в момент открытия счета.
    /// </summary>
    public struct ActiveRightInfo
    {
        public enum InfoType
        {
            Abonement,
            CountTicket,
            Other,
            Booking,
            /// <summary>Билет на число проходов (то же, что CountTicket)</summary>
            Ticket = CountTicket,
            /// <summary>Знак того, что прав больше, чем показано</summary>
            AndMore,
        }

        public InfoType Type { get; set; }

        public string Name { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public decimal Amount { get; set; }
        public decimal AmountTotal { get; set; }
        public bool IsTimePatternApplied { get; set; }
    }

}
