/*
 * Models a subscription-style account stock whose category is an AbonementType, and reads the time
 * pattern, indicator, tag and delay from that type. TryActivate applies the type's time pattern to
 * this instance. Before it does, it snapshots the current state into an ActivateUndoStore, so
 * UndoActivate can roll the change back. The IAccountTag.Amount getter runs a trial activation
 * with change notification switched off and checks validity for the current moment. It then
 * restores the snapshot in a finally block and reports 1 or 0. Activity and pass checks combine
 * the base class results with date checks from ITimableExtensions.
 */
using System;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.Abonements
{
    /// <summary>
    /// Абонемент
    /// </summary>
    public abstract class Abonement : CategoriedPassLimitedAccountStockBase, ITimeable, IIndicate, ITimeDelay, IAccountTag, ITag, IReprintableAccountStock
    {
        /// <summary>
        /// State captured by the most recent TryActivate, or null when there is nothing to undo.
        /// Each TryActivate overwrites it, so only the latest activation can be rolled back.
        /// </summary>
        private ActivateUndoStore _undoStore;

        public abstract bool IsTimePatternApplied { get; set; }

        [Nullable]
        public abstract DateTime Start { get; set; }

        [Nullable]
        public abstract DateTime End { get; set; }

        public abstract StockList<TimableHold> Holds { get; }

        public abstract StockList<TimingSchedule> Schedule { get; }

        [MapField("ExpectedExitTime")]
        public abstract DateTime? ReprinTime { get; set; }

        protected Abonement()
        {
            // Gives a new instance a non-null AbonementType, because TimePattern, TimeDelay,
            // Indicator and the tag all dereference it. AcceptChanges is called only after this
            // default is in place.
            AbonementType = TypeAccessor<AbonementType>.CreateInstance();
            AcceptChanges();
        }

        /// <summary>
        /// Тип абонемента
        /// </summary>
        [Association(ThisKey = "StockCategory.Id", OtherKey = "Id", CanBeNull = false)]
        public virtual AbonementType AbonementType
        {
            // Typed view of StockCategory. The cast throws InvalidCastException if StockCategory
            // holds a category of another type, and yields null when it is null.
            get { return (AbonementType)StockCategory; }
            set { StockCategory = value; }
        }

        [MapIgnore]
        public override bool IsActiveEx
        {
            get
            {
                // A limited abonement with no passes left, whose TillDate has reached End, is
                // inactive whatever the base class says.
                if (IsLimited && PassesLeft <= 0 && TillDate >= End)
                    return false;

                // Otherwise it is active only when the base class agrees and the period has not
                // ended at the current time.
                return base.IsActiveEx && ITimableExtensions.IsNotEnded(this, DateTimeExtensions.Now);
            }
        }

        [MapIgnore]
        public override string Name
        {
            get
            {
                // Without a type there is nothing to describe, so Name and therefore ToString
                // return null. The empty setter keeps the computed name from being overwritten.
                if (AbonementType == null)
                    return null;

                return StockHelper.GetTicketOrAbonementDesctiption(this, true);
            }
            set { }
        }

        public override string ToString()
        {
            return Name;
        }

        public void TryActivate()
        {
            // Treats the call as a sale happening now.
            TryActivate(true, DateTimeExtensions.Now);
        }

        public void TryActivate(bool isSell, DateTime now)
        {
            // The snapshot must be taken before SetTimePattern changes this object, or
            // UndoActivate would restore the already changed values.
            _undoStore = new ActivateUndoStore();
            _undoStore.SetFrom(this);
            AbonementType.TimePattern.SetTimePattern(this, isSell, now);
        }

        public void UndoActivate()
        {
            // Does nothing when no activation is pending. The store is cleared after restoring, so
            // a second call is also a no-op.
            if (_undoStore == null)
                return;

            _undoStore.SetTo(this);
            _undoStore = null;
        }

        public TimePattern TimePattern
        {
            get { return AbonementType.TimePattern; }
        }

        [MapIgnore]
        public bool WithSchedule
        {
            get { return Schedule.Count > 0; }
        }

        [MapIgnore]
        public float TimeDelay
        {
            get { return AbonementType.TimeDelay; }
            // Ignores writes, so the delay always comes from the type.
            set { }
        }

        public override bool CanPass(DateTime when, out string message)
        {
            // The return value comes only from the base check. A failed date check replaces the
            // message but does not change the result.
            var canPass = base.CanPass(when, out message);

            string dateMessage;
            if (!ITimableExtensions.IsValidForDate(this, null, when, 0, out dateMessage))
                message = dateMessage;

            return canPass;
        }

        public Indicate Indicator
        {
            get { return AbonementType.Indicator; }
            set { }
        }

        Tag ITag.Tag
        {
            get { return AbonementType.Tag2; }
            set { }
        }

        [MapIgnore]
        decimal IAccountTag.Amount
        {
            get
            {
                // Read once, so the activation and the validity check use the same instant.
                var now = DateTimeExtensions.Now;
                if (!IsActive)
                    return 0m;

                // A local snapshot, restored in finally on every return path, so reading Amount
                // leaves the abonement's values as they were before the call.
                var store = new ActivateUndoStore();
                try
                {
                    // Suppresses change notifications while the temporary activation changes
                    // properties. They are set back to true in finally.
                    NotifyChanges = false;
                    store.SetFrom(this);
                    TryActivate(false, now);

                    if (!IsTimePatternApplied)
                        return 0m;

                    string message;
                    // Counts as valid if now lies within the pattern's AllowedBeforeOrAfter
                    // tolerance. For example, with a tolerance that covers a few minutes past End,
                    // a check made just after End still returns 1.
                    if (ITimableExtensions.IsValidForDate(this, null, now, TimePattern.AllowedBeforeOrAfter, out message))
                        return 1m;
                }
                finally
                {
                    store.SetTo(this);
                    NotifyChanges = true;
                }

                return 0m;
            }
            set { }
        }

        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // An inactive abonement never blocks deletion. An active one blocks it while End is
            // later than when, for example when End is tomorrow and when is today.
            if (!IsActive)
                return false;

            return End > when;
        }
    }
}
