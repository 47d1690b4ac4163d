/*
 * Keeps an account stock's owning SuperAccount and that owner's AccountStocks list in step with
 * each other. The owner sits in an EditableValue, so owner changes are tracked, accepted and
 * rejected along with the generated members. Outside mapping, the Owner setter runs
 * SetOwnerInternal, which detaches the stock from the old owner. The setter then adds the stock to
 * the new owner's list unless it is already there, and raises a change notice. During mapping the
 * setter only stores the value, and EndMapping attaches the stock to the owner's list afterwards.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using BLToolkit.EditableObjects;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Счетный сток
    /// </summary>
    [MapField("SuperAccountId", "Owner.Id"), MapField("AccountStockId", "Id")]
    [TableName("AccountStock")]
    [DebuggerDisplay(DbgDisplayPrefix + DbgDisplayPostfix)]
    [Serializable]
    public abstract class AccountStockBase : TypableStockBase
    {
        internal const string DbgDisplayPostfix = " side: {Owner.Type}, Load: {LoadState}";
        internal const string PropNameOwnerConst = "Owner";

        /// <summary>
        /// Счетный сток активен для транзакции
        /// </summary>
        [Parameter(true)]
        public abstract bool IsActive { get; set; }

        [MapIgnore]
        public virtual bool IsActiveEx
        {
            get { return IsActive; }
        }
        /// <summary>
        /// Внешний ИД в системе билинга
        /// </summary>
        public abstract int? ExternalId { get; set; }


        /// <summary>
        /// Starts with a blank SuperAccount rather than null, so the Owner setter and
        /// SetOwnerInternal can call Equals and AccountStocks on the current owner before any real
        /// owner is assigned.
        /// </summary>
        private EditableValue<SuperAccount> _ownerInternal = new EditableValue<SuperAccount>(TypeAccessor<SuperAccount>.CreateInstance());
        /// <summary>
        /// The out flag is true when the owner does not change, or when the target already holds
        /// this very object; the Owner setter then skips adding it again.
        /// </summary>
        internal void SetOwnerInternal(SuperAccount value, out bool alredyExistInTarget)
        {
            if (_ownerInternal.Value != value || !_ownerInternal.Value.Equals(value))
            {
                AccountStock existStock = value.FindAccountStock(Id);
                alredyExistInTarget = ReferenceEquals(existStock, this);
                // Throws when a committed stock (non-zero Id) would join an owner that already
                // holds a different object with the same Id, unless mapping is under way.
                if (Id != 0 && existStock != null && alredyExistInTarget == false && IsInMapping == false) throw new ArgumentException(@"В новом владельце уже есть этот сток");

                // The stock leaves the previous owner's list before the new owner is stored.
                _ownerInternal.Value.AccountStocks.Remove(this as AccountStock);
                _ownerInternal.Value.RemoveJunk();
                _ownerInternal.Value = value;
            }
            else
            {
                alredyExistInTarget = true;
            }
        }
        /// <summary>
        /// Владелец стока (счет? касса?)
        /// </summary>
        [Association(ThisKey = "Owner.Id", OtherKey = "Id", CanBeNull = false), MapIgnore, NoInstance]
        [Relation("SuperAccountId", "SuperAccountId", IsToOne = true)]
        public SuperAccount Owner
        {
            get { return _ownerInternal.Value; }
            set
            {
                // While mapping, only the reference is stored; list maintenance is deferred to
                // EndMapping, where the owner is fully loaded.
                if (IsInMapping || value.IsInMapping)
                {
                    _ownerInternal.Value = value;
                    return;
                }

                if (_ownerInternal.Value != value || !_ownerInternal.Value.Equals(value))
                {
                    bool alredyExistInTarget;
                    SetOwnerInternal(value, out alredyExistInTarget);

                    // Adding only when the target lacks this object keeps an owner's list free of
                    // duplicates.
                    if (! IsInMapping && ! alredyExistInTarget)
                        value.AccountStocks.Add((AccountStock)this);

                    OnPropertyChanged(PropNameOwner);
                }
            }
        }
        public static readonly string PropNameOwner = "Owner";
        private static readonly PropertyInfo PropOwner = typeof (AccountStockBase).GetProperty(PropNameOwner);

        /// <summary>
        /// Attaches the mapped stock to its owner, unless the owner is itself still mapping.
        /// </summary>
        public override void EndMapping(InitContext initContext)
        {
            if (!Owner.IsInMapping)
            {
                // With an empty list there is nothing to compare against, so the stock is added
                // directly.
                if (Owner.AccountStocks.Count == 0)
                    Owner.AccountStocks.Add(this);

                else if (IsCommitted)
                {
                    var tempStock = Owner.FindAccountStock(Id);
                    if (!ReferenceEquals(tempStock, null))
                    {
                        // When another object with the same Id is already listed, that object is
                        // swapped out, so the owner holds the freshly mapped instance.
                        if (!ReferenceEquals(this, tempStock))
                        {
                            Owner.AccountStocks.Remove(tempStock);
                            Owner.AccountStocks.Add(this);
                        }
                    }
                    else
                        Owner.AccountStocks.Add(this);
                }
                else if (!Owner.AccountStocks.Contains(this))
                {
                    Owner.AccountStocks.Add(this);
                }
            }
            base.EndMapping(initContext);
        }
        /// <summary>
        /// Создание экземпляра класса с заполнением полей по умалчианию
        /// </summary>
        /// <returns></returns>
        public static AccountStockBase CreateInstance()
        {
            AccountStockBase instance = (AccountStockBase)Map.CreateInstance(typeof(AccountStockBase));
            // Accepting changes right after creation makes the default values the baseline, so a
            // new instance does not report itself as dirty.
            instance.AcceptChanges();
            return instance;
        }
        [MapIgnore]
        public override bool IsDirty
        {
            get
            {
                // A changed owner counts as a change of the stock.
                return base.IsDirty || _ownerInternal.IsDirty;
            }
        }

        protected override void AcceptStockChanges()
        {
            _ownerInternal.AcceptChanges();
            base.AcceptStockChanges();
        }
        protected override void RejectStockChanges()
        {
            if (_ownerInternal.IsDirty)
            {
                // The current owner is captured before RejectChanges restores the earlier one, so
                // the stock can then be removed from the list it was moved into.
                SuperAccount currentOwnerAddress = _ownerInternal.Value;
                _ownerInternal.RejectChanges();
                currentOwnerAddress.AccountStocks.Remove(this);
                OnPropertyChanged(PropNameOwner);
            }
            base.RejectStockChanges();
        }

        public override void AcceptMemberChanges(string memberName)
        {
            if(memberName == PropNameOwner)
            {
                _ownerInternal.AcceptChanges();
                return;
            }
            base.AcceptMemberChanges(memberName);
        }

        public override void RejectMemberChanges(string memberName)
        {
            // Rejecting Owner when it is not dirty does nothing.
            if(memberName == PropNameOwner)
            {
                if(_ownerInternal.IsDirty)
                {
                    SuperAccount currentOwnerAddress = _ownerInternal.Value;
                    _ownerInternal.RejectChanges();
                    currentOwnerAddress.AccountStocks.Remove(this);
                    OnPropertyChanged(PropNameOwner);
                    return;
                }
            }
            else
            {
                base.RejectMemberChanges(memberName);
                return;
            }
        }

        public override bool IsDirtyMember(string memberName)
        {
            if (memberName == PropNameOwner)
                return _ownerInternal.IsDirty;

            return base.IsDirtyMember(memberName);
        }

        
        /// <summary>
        /// Dirty generated members are gathered first, and Owner is added by hand because its state
        /// lives in _ownerInternal.
        /// </summary>
        public override PropertyInfo[] GetDirtyMembers()
        {
            ArrayList list = new ArrayList();

            if (this is IMemberwiseEditable)
                ((IMemberwiseEditable)this).GetDirtyMembers(null, list);

            if (_ownerInternal.IsDirty)
                list.Add(PropOwner);

            return (PropertyInfo[])list.ToArray(typeof(PropertyInfo));
        }
    }

}
