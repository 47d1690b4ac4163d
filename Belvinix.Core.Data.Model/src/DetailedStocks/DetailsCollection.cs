/*
 * Keeps owner/detail links consistent in both directions for master-detail stocks. A DetailStock's
 * Owner setter never writes the owner field itself: it removes the detail from the old owner's
 * Details and adds it to the new owner's, and the collection's OnAdd and OnRemove hooks set or
 * clear the field. An added detail is first removed from any owner's collection it already
 * belonged to, so it is listed under one owner at a time. Each detail is created attached to a
 * placeholder owner instance, which CreateInstance(owner) then swaps for the real one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BLToolkit.ComponentModel;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.DetailedStocks
{
    public class DetailsCollection<TOwnerType, TDetailsType> : StockList<TDetailsType>, ITypedList
        where TOwnerType : Stock, IHasDetails<TOwnerType, TDetailsType>
        where TDetailsType : DetailStock<TOwnerType, TDetailsType>
    {
        private readonly TOwnerType _owner;

        public DetailsCollection(TOwnerType owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            _owner = owner;
        }

        public TOwnerType Owner
        {
            get { return _owner; }
        }

        protected override void OnAdd(object value)
        {
            var item = (TDetailsType) value;

            // Detaching from the previous owner first is what moves a detail rather than listing
            // it under two owners.
            if (item.Owner != null)
            {
                item.Owner.Details.Remove(item);
            }

            item.SetOwnerRaw(Owner);

            base.OnAdd(value);
        }

        protected override void OnRemove(object value)
        {
            ((TDetailsType) value).SetOwnerRaw(default(TOwnerType));

            base.OnRemove(value);
        }

        #region Implementation of ITypedList

        PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // На гриде показываем свойства объекта TDetailsType
            return TypeDescriptor.GetProperties(typeof (TDetailsType));
        }

        string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
        {
            return "Details";
        }

        #endregion
    }


    public static class TestExtension
    {
        /// <summary>
        /// Returns the name of the member the lambda body reads, such as "Scope" for b =&gt;
        /// b.Scope, and null for any other expression; a value-type member read with TT of object
        /// is wrapped in a conversion node, so it also yields null.
        /// </summary>
        public static string nameof<T, TT>(this T obj, System.Linq.Expressions.Expression<Func<T, TT>> propertyAccessor)
        {
            if (propertyAccessor.Body.NodeType == System.Linq.Expressions.ExpressionType.MemberAccess)
            {
                var pi = propertyAccessor.Body as System.Linq.Expressions.MemberExpression;
                return pi == null ? null : pi.Member.Name;
            }

            return null;
        }
    }

    public abstract class DetailStock<TOwnerType, TDetailsType> : Stock
        where TOwnerType : Stock, IHasDetails<TOwnerType, TDetailsType>
        where TDetailsType : DetailStock<TOwnerType, TDetailsType>
    {
        private TOwnerType _owner;

        protected DetailStock()
	    {
            // The placeholder owner is accepted at once so it carries no pending changes.
            Owner = CreateInstance<TOwnerType>();
            Owner.AcceptChanges();
	    }


        public TOwnerType Owner
        {
            get { return _owner; }
            set
            {
                if (Owner != null)
                {
                    Owner.Details.Remove(this);
                }

                if (value != null)
                {
                    value.Details.Add((TDetailsType)this);
                }
            }
        }

        internal void SetOwnerRaw(TOwnerType newOwner)
        {
            _owner = newOwner;
        }

        public static TDetailsType CreateInstance()
        {
            var result = CreateInstance<TDetailsType>();
		    result.AcceptChanges();
		    return result;
        }
        public static TDetailsType CreateInstance(TOwnerType owner)
		{
           var result = CreateInstance();
		   result.Owner = owner;

		   return result;
		}
    }
}
