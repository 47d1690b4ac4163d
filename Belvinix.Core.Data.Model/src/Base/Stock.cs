/*
 * Abstract base for persisted entities built on BLToolkit editable objects, whose identity is an
 * integer Id where zero or less means the entity is not yet committed. Equality and hashing rest
 * on the runtime type and Id, so an uncommitted entity equals only itself. Clone creates an
 * instance of the runtime type, fills it through CopyTo with BLToolkit member mapping, and then
 * accepts changes so the copy starts clean. AcceptChanges and RejectChanges run a subclass hook
 * before the base work, behind a flag that turns nested calls into no-ops. The audit name built
 * from Id, optional type and optional name also serves as ToString.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Agreements;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.StrictTickets;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// The debugger shows the type name, "#" and Id, then the load state, built from the two
    /// constants below.
    /// </summary>
    [Serializable]
    [DebuggerDisplay(DbgDisplayPrefix + DbgDisplayPostfix)]
    [NonUpdatable(FieldName = PropNameIdConst, OnInsert = false)]
    [GlobalInstanceType(typeof(TimePattern), typeof(InstancedEditableValue<TimePattern>))]
    [GlobalInstanceType(typeof(DayType), typeof(InstancedEditableValue<DayType>))]
    [GlobalInstanceType(typeof(Calendar), typeof(InstancedEditableValue<Calendar>))]
    [GlobalInstanceType(typeof(PlaceType), typeof(InstancedEditableValue<PlaceType>))]
    [GlobalInstanceType(typeof(AgreementType), typeof(InstancedEditableValue<AgreementType>))]
    [GlobalInstanceType(typeof(DefectReason), typeof(InstancedEditableValue<DefectReason>))]
    [GlobalInstanceType(typeof(ProcatCategory), typeof(InstancedEditableValue<ProcatCategory>))]
    public abstract class Stock : EditableObject, IComparable<Stock>, ISetId
    {
        internal const string DbgDisplayPrefix = "{GetType().Name} #{Id}.";
        internal const string DbgDisplayPostfix = " Load: {LoadState}";
        /// <summary>
        /// The const exists because attribute arguments must be compile-time constants; PropNameId
        /// holds the same text for runtime use.
        /// </summary>
        internal const string PropNameIdConst = "Id";

        public static readonly string PropNameId = "Id";

        internal readonly object SyncRoot = new object();

        /// <summary>
        /// Reentrancy guard shared by AcceptChanges and RejectChanges: while either runs, a nested
        /// call to either returns at once.
        /// </summary>
        private bool _isChanging;

        protected Stock()
        {
        }

        /// <summary>
        /// BLToolkit's type builder supplies the body of these abstract properties; Parameter gives
        /// LoadState its starting value of None.
        /// </summary>
        [MapIgnore]
        [Parameter(StockLoadState.None)]
        public abstract StockLoadState LoadState { get; set; }

        /// <summary>
        /// NullValue(0) maps a missing key to 0, which IsNotCommitted treats as uncommitted.
        /// </summary>
        [PrimaryKey]
        [GlobalKey]
        [Bindable(true)]
        [NullableAttribute]
        [NullValue(0)]
        public abstract int Id { get; set; }

        [MapIgnore]
        public bool IsNotCommitted
        {
            // For example, Id 0 or -5 counts as not committed and Id 1 as committed.
            get { return Id <= 0; }
        }

        [MapIgnore]
        public bool IsCommitted
        {
            get { return !IsNotCommitted; }
        }

        /// <summary>
        /// Copies matching members onto obj and returns that same obj, which Clone relies on.
        /// </summary>
        public virtual Stock CopyTo(Stock obj)
        {
            Map.ObjectToObject(this, obj);
            return obj;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Objects of different runtime types are never equal, even with the same Id.
            if (GetType() != obj.GetType())
            {
                return false;
            }

            var other = (Stock)obj;
            // The Id > 0 check keeps two distinct uncommitted objects (both Id 0) from comparing
            // equal; such objects match only by reference.
            return Id.Equals(other.Id) && Id > 0;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals because equal objects share an Id; all objects with Id 0
            // share one hash.
            return Id.GetHashCode();
        }

        public virtual Stock Clone()
        {
            // Uses the runtime type so a subclass gets a clone of its own generated type.
            var copy = (Stock)TypeAccessor.CreateInstanceEx(GetType());
            CopyTo(copy);
            // Clears change tracking so the copied values count as original, not as edits.
            copy.AcceptChanges();
            return copy;
        }

        public static T CreateInstance<T>() where T : Stock
        {
            return TypeAccessor<T>.CreateInstance();
        }

        public static Stock CreateInstance(Type type)
        {
            return (Stock)TypeAccessor.CreateInstance(type);
        }

        /// <summary>
        /// Returns the given name, or a resource placeholder when it is null or empty.
        /// </summary>
        internal virtual string UserFriendly(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                return name;
            }

            return Properties.Resources.NoName2;
        }

        public virtual int CompareTo(Stock other)
        {
            // A null other counts as Id 0, so Id 5 compared with null gives 5, sorting after it.
            int otherId = ReferenceEquals(other, null) ? 0 : other.Id;
            return Math.Min(Id - otherId, int.MaxValue);
        }

        public override void AcceptChanges()
        {
            if (_isChanging)
            {
                return;
            }

            try
            {
                _isChanging = true;
                // The subclass hook runs before the base commit, still under the guard.
                AcceptStockChanges();
                base.AcceptChanges();
            }
            finally
            {
                // The flag is reset in finally so a throwing hook does not leave the object
                // permanently ignoring later calls.
                _isChanging = false;
            }
        }

        protected virtual void AcceptStockChanges()
        {
        }

        protected virtual void RejectStockChanges()
        {
        }

        public override void RejectChanges()
        {
            if (_isChanging)
            {
                return;
            }

            try
            {
                _isChanging = true;
                // Same order as AcceptChanges: subclass state is reverted before the base
                // rollback.
                RejectStockChanges();
                base.RejectChanges();
            }
            finally
            {
                _isChanging = false;
            }
        }

        public virtual string GetAuditEntityName()
        {
            // Only TypableStockBase instances contribute an entity name, its StockType in square
            // brackets; others give an empty string.
            var typable = this as TypableStockBase;
            if (ReferenceEquals(typable, null))
            {
                return string.Empty;
            }

            return string.Format("[{0}]", typable.StockType);
        }

        public virtual string GetAuditName()
        {
            var sb = new StringBuilder(64);
            // With Id 7, a StockType shown as X and name "A", the result is "#7 [X] A"; missing
            // parts and their spaces are left out.
            sb.AppendFormat("#{0}", Id);

            var named = this as INamedEntity;
            string entityName = GetAuditEntityName();

            if (!string.IsNullOrEmpty(entityName))
            {
                sb.Append(' ');
                sb.Append(entityName);
            }

            if (named != null)
            {
                sb.Append(' ');
                sb.Append(named.Name);
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return GetAuditName();
        }
    }
}
