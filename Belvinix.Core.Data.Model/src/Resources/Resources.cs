/*
 * Resource categories (ResourceBase) and countable resource stocks (ResourceCount) each keep a
 * list of AccountTag entries, each pairing a Tag with an amount. They expose these entries as
 * IAccountTag for enumeration, and Add sets the owner before appending. ResourceStockBase and
 * ResourceTime are account stocks whose category is a Resource. Their constructors create a
 * default Resource and accept it as unchanged state, and the Name of ResourceCount and
 * ResourceTime is read from that resource and cannot be set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Common.Misc.DataAccess.Base;

namespace Belvinix.Core.Data.Model.Resources
{
    /// <summary>
    /// Тип ресурса
    /// </summary>
    [Uploadable]
    [IgnoreIEnumerable]
    public abstract class ResourceBase : Category, IEnumerable<IAccountTag>
    {
        public IEnumerator<IAccountTag> GetEnumerator()
        {
            // The generic enumerator casts each entry to IAccountTag, while the non-generic one
            // returns the list's own enumerator.
            return Tags.Select(t => (IAccountTag)t).GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return Tags.GetEnumerator();
        }

        public AccountTag Add(AccountTag tag)
        {
            // The owner is set before the entry joins the list, and the same instance is returned
            // so callers can keep configuring it.
            tag.Owner = this;
            Tags.Add(tag);
            return tag;
        }

        public AccountTag Add(Tag tag, decimal amount)
        {
            // The entry is always appended, even if Contains would already find the tag, so
            // callers that need one entry per tag check Contains first.
            AccountTag ret = Stock.CreateInstance<AccountTag>();
            ret.Tag = tag;
            ret.Amount = amount;
            return Add(ret);
        }

        public bool Contains(Tag tag)
        {
            // The match uses t.Tag.Equals, so an entry whose Tag is null throws here.
            return Tags.Where(t => t.Tag.Equals(tag)).FirstOrDefault() != null;
        }

        public abstract StockList<AccountTag> Tags { get; }

        /// <summary>
        /// ExternalId is stored in the DisplayFormat column.
        /// </summary>
        [MapField("DisplayFormat")]
        public abstract string ExternalId { get; set; }
    }

    /// <summary>
    /// Ресурс
    /// </summary>
    public abstract class Resource : ResourceBase
    {
    }

    /// <summary>
    /// Подсчитываемый расходый ресурс
    /// </summary>
    [Uploadable]
    [IgnoreIEnumerable]
    public abstract class ResourceCount : ResourceStockBase, IEnumerable<IAccountTag>
    {
        public IEnumerator<IAccountTag> GetEnumerator()
        {
            return Tags.Select(t => (IAccountTag)t).GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return Tags.GetEnumerator();
        }

        public AccountTag Add(AccountTag tag)
        {
            // This works like ResourceBase.Add, but the owner here is this stock rather than a
            // category.
            tag.Owner = this;
            Tags.Add(tag);
            return tag;
        }

        public AccountTag Add(Tag tag, decimal amount)
        {
            AccountTag ret = Stock.CreateInstance<AccountTag>();
            ret.Tag = tag;
            ret.Amount = amount;
            return Add(ret);
        }

        public bool Contains(Tag tag)
        {
            return Tags.Where(t => t.Tag.Equals(tag)).FirstOrDefault() != null;
        }

        [MapIgnore]
        public override string Name
        {
            // The getter reads the Resource category's name, so it fails if Resource is null. The
            // setter discards any value.
            get { return Resource.Name; }
            set { }
        }

        [Relation(Destination = typeof(AccountTag))]
        public abstract StockList<AccountTag> Tags { get; }
    }

    /// <summary>
    /// Базовый класс ресурсов со списанием
    /// </summary>
    public abstract class ResourceStockBase: AccountStock
    {
        protected ResourceStockBase()
        {
            // Every new stock starts with a default Resource category. AcceptChanges keeps this
            // assignment from counting as a pending edit.
            StockCategory = TypeAccessor<Resource>.CreateInstance();
            AcceptChanges();
        }

        public abstract DateTime? PreBookedTill { get; set; }
        public abstract int? PreBookedUserId { get; set; }

        /// <summary>
        /// Категория полиса, для подсчитываемого ресурса, или сам полис для одновременного ресурса
        /// </summary>
        public Resource Resource
        {
            get
            {
                // The cast throws if StockCategory is not a Resource.
                return (Resource)StockCategory;
            }
            set
            {
                StockCategory = value;
            }
        }

        [MapIgnore]
        public virtual bool CanBook
        {
            // Booking depends on the owner being operatable. Locker overrides this to always
            // return true.
            get { return Owner.IsOperatable; }
        }
    }

    /// <summary>
    /// Базовый класс ресурсов со списанием
    /// </summary>
    public abstract class ResourceTime: AccountStock
    {
        protected ResourceTime()
        {
            // This uses the same default-category setup as ResourceStockBase.
            StockCategory = TypeAccessor<Resource>.CreateInstance();
            AcceptChanges();
        }

        /// <summary>
        /// Категория полиса, для подсчитываемого ресурса, или сам полис для одновременного ресурса
        /// </summary>
        public Resource Resource
        {
            get
            {
                return (Resource)StockCategory;
            }
            set
            {
                StockCategory = value;
            }
        }

        [MapIgnore]
        public override string Name
        {
            // The name comes from the Resource category, and writes are discarded.
            get { return Resource.Name; }
            set { }
        }
    }
}
