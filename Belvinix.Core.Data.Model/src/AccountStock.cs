/*
 * Defines the abstract base for account stocks (per-category entries held by an owner) and a
 * factory that picks concrete stock types from a category. CreateInstances maps a Category subtype
 * to one or more stock instances and binds the category onto each. The category sits in an
 * EditableValue beside the base class's change tracking, so the dirty, accept and reject overrides
 * consult both together. Clone copies a stock of a matching type, zeroes Id and Amount, optionally
 * attaches it to a destination and points it at the pattern's category. GetSellDestination chooses
 * which argument slot the stock takes from its owner's organization flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// The debugger string joins the same text as DbgDisplayPrefix with DbgDisplayPostfix, showing
    /// type, id, category name, amount, owner side and load state.
    /// </summary>
    [DebuggerDisplay("{StockType} #{Id}. {StockCategory.Name}" + DbgDisplayPostfix)]
    public abstract class AccountStock : AccountStockBase, IAccounting, INamedEntity, IProduct, ICategory
	{

        /// <summary>
        /// Создает экземпляры AccountStock в зависимости от категории (Категория = Валюта, Тип абонемента, счетчик ресурса, реал-номер для пль и груза, кол-во на ДК (шаблоно))
        /// </summary>
        /// <param name="category">Категория, нового стока</param>
        public static List<AccountStock> CreateInstances(Category category, bool emptyForUnknown = false)
        {
            // A null category cannot be classified, so it is rejected before any type test.
            if (category == null)
            {
                throw new ArgumentNullException("category");
            }

            // Capacity 1 fits most branches; the PaidZone branch and the goods branch can add
            // more, and the list grows as needed.
            List<AccountStock> result = new List<AccountStock>(1);

            // The checks run in order and the first matching test wins, so if one listed category
            // type derived from another, the earlier test would decide the stock type.
            if (category is AbonementType)
            {
                result.Add(Stock.CreateInstance<AbonementTypeStock>());

            } else if (category is Currency)
            {
                result.Add(Stock.CreateInstance<Money>());

            } else if (category is CountGoodCategory)
            {
                result.Add(Stock.CreateInstance<CountGood>());

            } else if (category is FacilityType)
            {
                result.Add(Stock.CreateInstance<Facility>());

            } else if (category is CountTicketType)
            {
                result.Add(Stock.CreateInstance<CountTicketTypeStock>());

            } else if (category is ProcatCategory)
            {
                result.Add(Stock.CreateInstance<ProcatCategoryStock>());

            } else if (category is DiscountType)
            {
                result.Add(Stock.CreateInstance<Discount>());

            } else if (category is BonusType)
            {
                result.Add(Stock.CreateInstance<Bonus>());

            } else if (category is PaidZone)
            {
                //Создаём и посещения, и время, на разных ЭУ могут быть разные варианты 
                result.Add(Stock.CreateInstance<PaidZoneVisit>());
                // Both stocks receive the same category in the final ForEach, so this branch
                // returns a two-element list.
                result.Add(Stock.CreateInstance<PaidZoneTime>());

            } else if (category is PacketType)
            {
                result.Add(Stock.CreateInstance<Packet>());
            } else if (category is Belvinix.Core.Data.Model.Resources.Resource)
            {
                result.Add(Stock.CreateInstance<ResourceTime>());
            }
            else if (category.StockType.GetCategoryTargets().Any(a=>a.IsGood()))
            {
                // For any other category, the stock type's category targets are filtered to goods
                // and each is built by name through MapDataDictionary, so one category can produce
                // several stocks.
                foreach (var stockName in category.StockType.GetCategoryTargets().Where(a => a.IsGood()))
                    result.Add((AccountStock)MapDataDictionary.CreateStockInstance(stockName));
            }
            else
            {
                // With emptyForUnknown the caller gets an empty list instead of an exception when
                // no branch recognizes the category.
                if (emptyForUnknown)
                    return new List<AccountStock>();
                throw new ArgumentException(string.Format(Properties.Resources.AccountStock_CreateInstances_UnexpectedCategoriesType, category.GetType().Name));
            }

            // Every created stock is bound to the category passed in, replacing the default
            // category that the _category field initializer creates.
            result.ForEach(s => s.StockCategory = category);

            return result;
        }

		[MapIgnore]
		public bool IsOwnerValid
		{
			// True only while the owner's AccountStocks collection still contains this exact
			// instance; Owner is dereferenced directly, so it must be set.
			get { return Owner.AccountStocks.Contains(this); }
		}

		/// <summary>
		/// The association key is the nested StockCategory.Id, matched against the category's Id.
		/// </summary>
		[Association(ThisKey = "StockCategory.Id", OtherKey = "Id")]
        public virtual Category StockCategory
		{
			get { return _category.Value; }
			set
			{
				_category.Value = value;
				// Notifications fire only while the value differs from its last accepted one, so
				// reassigning the accepted value raises nothing; both the fixed name and the
				// mirror name are raised.
				if (_category.IsDirty)
				{
					OnPropertyChanged(PnStockCategory);
                    OnPropertyChanged(_categoryMirror);
				}
			}
		}

        /// <summary>
        /// Starts with a fresh Category so a new stock has a non-null category, which Clone maps
        /// values into.
        /// </summary>
        private EditableValue<Category> _category = new EditableValue<Category>(CreateInstance<Category>());
        /// <summary>
        /// A second property name treated as the category in notifications and in the dirty, accept
        /// and reject checks; it is protected, so subclasses can change it.
        /// </summary>
        protected string _categoryMirror = "StockCategory";

        /// <summary>Абстрактное количество</summary>

        public abstract decimal Amount
	    {
            get; set;
	    }

        [DisplayName("Имя")]
        [MaxLength(100)]
        [MinValue(1)]
        [Trimmable]
        public abstract string Name
	    {
            get; set;
		}

        /// <summary>Была ли изменена категория или сам объект</summary>
        [MapIgnore]
        public override bool IsDirty
        {
            get
            {
                // A category change counts as a change of the whole stock even when no other
                // member is dirty.
                return _category.IsDirty || base.IsDirty;
            }
        }

        /// <summary>Создать экземляр указанного типа</summary>
        /// <param name="typeToCreate">Тип создаваемого стока</param>
        /// <param name="dest">Если оставить <code>null</code>, не добавит в торговую единицу</param> 
        public AccountStock Clone(Type typeToCreate, ParentStockBase dest = null)
        {
            // This stock serves as the pattern.
            return Clone(typeToCreate, this, dest);
        }

        /// <summary>Создать экземляр указанного типа</summary>
        /// <typeparam name="TStock">Тип создаваемого стока</typeparam>
        /// <param name="dest">Если оставить <code>null</code>, не добавит в торговую единицу</param> 
        public TStock Clone<TStock>(SuperAccount dest = null) where TStock : AccountStock
        {
            // SuperAccount is accepted as the destination because it converts to ParentStockBase;
            // the clone is cast to TStock.
            return (TStock)Clone(typeof(TStock), dest);
        }

        /// <summary>
        /// Base stocks never block deleting their client; Card overrides this.
        /// </summary>
        public virtual bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            return false;
        }

        /// <summary>Создать экземляр указанного типа</summary>
        /// <param name="typeToCreate">Тип создаваемого стока</param>
        /// <param name="pattern">Источник</param> 
        /// <param name="dest">Если оставить <code>null</code>, не добавит в торговую единицу</param> 
        protected virtual AccountStock Clone(Type typeToCreate, AccountStock pattern, ParentStockBase @dest = null)
        {
            var oldType = pattern.GetType();
            // The requested type must be the pattern's type or a base of it and share its simple
            // name: requesting Card for a pattern whose runtime type is a subclass also named Card
            // passes, while requesting AccountStock for a Card pattern throws.
            if (!TypeHelper.IsSameOrParent(typeToCreate, oldType) || typeToCreate.Name != oldType.Name)
            {
                throw new ArgumentException(
                    string.Format("typeToCreate '{0}' не совпадает с типом стока-источника '{1}'", typeToCreate.Name,
                                  oldType.Name));
            }

            AccountStock newInstance = (AccountStock)CreateInstance(typeToCreate);

            Map.ObjectToObject(pattern, newInstance);
            // Category values are first copied into the clone's own category object; at the end
            // that object is replaced by the pattern's instance.
            Map.ObjectToObject(pattern.StockCategory, newInstance.StockCategory);
            
            // Id and Amount are zeroed, so the clone keeps the pattern's descriptive fields but
            // not its identity or quantity.
            newInstance.Id = 0;
            newInstance.Amount = 0;

            if (dest != null)
            {
                // After the clone is added to the destination, the change recorded under
                // PropNameOwnerConst is accepted, so attaching alone does not leave that member
                // dirty.
                dest.AccountStocks.Add(newInstance);
                newInstance.AcceptMemberChanges(PropNameOwnerConst);
            }

            // The clone ends up referring to the pattern's own category instance.
            newInstance.StockCategory = pattern.StockCategory;
            
            return newInstance;
        }

        protected override void AcceptStockChanges()
            {
            // The category is accepted together with the base stock state, so IsDirty clears
            // completely.
            _category.AcceptChanges();
            base.AcceptStockChanges();
            }

        protected override void RejectStockChanges()
            {
            // Restores the category to its last accepted value along with the base stock state.
            _category.RejectChanges();
            base.RejectStockChanges();
            }

        public override bool IsDirtyMember(string memberName)
            {
            // Either category property name reports the category's own dirty state; any other name
            // goes to the base.
            return memberName == PnStockCategory || memberName == _categoryMirror ? _category.IsDirty : base.IsDirtyMember(memberName);
            }

        public override void AcceptMemberChanges(string memberName)
            {
            // A null or empty member name stands for all members, so the category is accepted too
            // before the base handles the rest.
            if (memberName == PnStockCategory || memberName == _categoryMirror || string.IsNullOrEmpty(memberName))
            _category.AcceptChanges();
            base.AcceptMemberChanges(memberName);
            }

        public override void RejectMemberChanges(string memberName)
        {
            // Same rule as AcceptMemberChanges: the category is rolled back for its own names or
            // for a null or empty name.
            if (memberName == PnStockCategory || memberName == _categoryMirror || string.IsNullOrEmpty(memberName))
            _category.RejectChanges();
            base.RejectMemberChanges(memberName);
            }

        /// <summary>
        /// The setter and the member-change overrides compare against this name.
        /// </summary>
        public const string PnStockCategory = "StockCategory";
        public static readonly string PropNameAmount = "Amount";
        internal const string PropNameAmountConst = "Amount";
        /// <summary>Префикс при отладке</summary>
        internal const string DbgDisplayPrefix = "{StockType} #{Id}. {StockCategory.Name}";
        /// <summary>Постфикс при отладке</summary>
        internal const string DbgDisplayPostfix = " Amount: {Amount}, side: {Owner.Type}, Load: {LoadState}";

        /// <summary>Может совершить продажу</summary>
        /// <returns>Получатель</returns>
        public virtual AssertSpRightsResult<AccountStock> GetSellDestination(SuperAccount client, ServicePoint servicePoint, CheckRightParam checkRigh)
        {
            // When the owner is not an organization the stock goes in the second argument slot,
            // otherwise in the first; the other slot receives null.
            if (!Owner.IsOrganization)
            {
                return SellerExtensions.AssertSpRights<AccountStock>(null, this, servicePoint, client, checkRigh);
            }
            else
            {
                return SellerExtensions.AssertSpRights<AccountStock>(this, null, servicePoint, client, checkRigh);
            }
        }

        public virtual void ProcessSell(IParameterResolver resolver)
        {
            // Selling a base stock does nothing; subclasses can override this to act on the
            // resolver.
            return;
        }
    }
}
