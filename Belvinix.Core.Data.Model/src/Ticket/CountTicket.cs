/*
 * Count ticket held as account stock, whose category is a CountTicketType and whose Amount counts
 * the uses left. Activation is delegated to the category's TimePattern, and UndoActivate rolls
 * back Start, End and IsTimePatternApplied. The IAccountTag.Amount getter runs a trial activation
 * on a snapshot and then restores it. Activity, pass checks and the client-delete block combine
 * Amount and End with the pass limits of the base class.
 */
using System;
using System.Diagnostics;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.ScheduleObjects;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Data.Model.Ticket
{
    [Serializable]
    [DebuggerDisplay(@"Id={Id} CountTicket={TicketType.Name} Amount={Amount}")]
    public abstract class CountTicket : CategoriedPassLimitedAccountStockBase,
                                        ITimeable, IIndicate, ITimeDelay, IAccountTag, ITag, IReprintableAccountStock
    {
        /// <summary>
        /// Attaches a blank CountTicketType so TicketType is not null on a new ticket.
        /// AcceptChanges then takes that state as the unmodified baseline.
        /// </summary>
        protected CountTicket()
        {
            TicketType = TypeAccessor<CountTicketType>.CreateInstance();
            AcceptChanges();
        }

        [MapIgnore]
        public CountTicketType TicketType
        {
            // The category lives in StockCategory; a category of another type makes this cast
            // throw.
            get { return (CountTicketType) StockCategory; }
            set { StockCategory = value; }
        }

        [MapIgnore]
        public override bool IsActiveEx
        {
            get
            {
                // A limited ticket with no passes left is inactive when its TillDate is set and
                // not before End, whatever its Amount.
                if (IsLimited && PassesLeft <= 0 && TillDate != null && TillDate.Value >= End)
                {
                    return false;
                }
                // Otherwise the ticket needs the base checks, at least one use left, and an End
                // not yet passed at the current time.
                return (base.IsActiveEx && Amount > 0 && this.IsNotEnded(DateTimeExtensions.Now));
            }
        }

        [MapIgnore]
        public decimal UsageCount
        {
            get
            {
                // For example, MaxTimes 10 and Amount 3 give 7 uses made. A negative Amount yields
                // 0, and an Amount above MaxTimes throws.
                if (Amount < 0)
                {
                    return 0;
                }
                if (Amount > TicketType.MaxTimes)
                {
                    throw new InvalidOperationException(@"Amount > TicketType.MaxTimes");
                }
                return TicketType.MaxTimes - Amount;
            }
        }

        [MapIgnore]
        public override string Name
        {
            get
            {
                // Null without a category; the setter ignores its value because the name is
                // derived.
                if (TicketType == null)
                {
                    return null;
                }
                return StockHelper.GetTicketOrAbonementDesctiption(this, true);
            }
            set {}
        }

        public abstract bool IsTimePatternApplied { get; set; }

        [Nullable]
        public abstract DateTime Start { get; set; }

        [Nullable]
        public abstract DateTime End { get; set; }

        public void TryActivate()
        {
            // Activates as a sale at the current time.
            TryActivate(true, DateTimeExtensions.Now);
        }

        public void UndoActivate()
        {
            // Reverts these three members to their accepted values, discarding changes made since
            // the last AcceptChanges.
            RejectMemberChanges("Start");
            RejectMemberChanges("End");
            RejectMemberChanges(@"IsTimePatternApplied");
        }

        public void TryActivate(bool isSell, DateTime now)
        {
            // The category's time pattern decides how this ticket is activated for the given sale
            // flag and moment.
            TicketType.TimePattern.SetTimePattern(this, isSell, now);
        }

        public TimePattern TimePattern
        {
            get
            {
                return TicketType.TimePattern;
            }
        }

        public abstract StockList<TimingSchedule> Schedule { get; }

        [MapIgnore]
        public bool WithSchedule
        {
            get
            {
                // True when at least one timing schedule entry is attached.
                return (Schedule.Count > 0);
            }
        }

        [MapIgnore]
        public float TimeDelay
        {
            // Read from the category; assigned values are discarded.
            get { return TicketType.TimeDelay; }
            set {}
        }

        public override bool CanPass(DateTime when, out string message)
        {
            // The base result is returned unchanged and only the message is replaced below. When
            // both apply, the date message overrides the used-up message.
            bool ret = base.CanPass(when, out message);
            if (Amount <= 0)
            {
                message = Properties.Resources.CountTicket_CanPass_Used;
            }
            string lastDateMessage;
            if (!this.IsValidForDate(null, when, 0, out lastDateMessage))
            {
                message = lastDateMessage;
            }
            return ret;
        }

        public Indicate Indicator
        {
            get { return TicketType.Indicator; }
            set {}
        }

        Tag ITag.Tag
        {
            get { return TicketType.Tag2; }
            set { }
        }

        public abstract StockList<TimableHold> Holds { get; }

        [MapField("ExpectedExitTime")]
        public abstract DateTime? ReprinTime { get; set; }

        [MapIgnore]
        decimal IAccountTag.Amount
        {
            // Reports 1 or 0, never the stored Amount. It is 1 only when a trial non-sale
            // activation at the current time applies the time pattern and the ticket is valid for
            // that moment.
            get
            {
                if (!IsActive || Amount == 0)
                {
                    return 0;
                }
                // The snapshot and the finally block restore the activation state and re-enable
                // notifications on every exit path. NotifyChanges ends true regardless of its
                // earlier value.
                var undoStore = new ActivateUndoStore();
                try
                {
                    NotifyChanges = false;
                    undoStore.SetFrom(this);
                    DateTime now = DateTimeExtensions.Now;
                    TryActivate(false, now);
                    if (!IsTimePatternApplied)
                    {
                        return 0;
                    }
                    if (this.IsValidForDate(now))
                    {
                        return 1;
                    }
                }
                finally
                {
                    undoStore.SetTo(this);
                    NotifyChanges = true;
                }
                return 0;
            }
            set { }
        }

        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // isTotalDelete is not consulted, and an inactive or used-up ticket never blocks
            // deletion.
            if (!IsActive || Amount <= 0)
            {
                return false;
            }
            // A ticket ending after when blocks deletion. One already ended blocks only if its End
            // equals the endless marker date.
            if (End > when)
            {
                return true;
            }
            return End == TimePattern.Endless.EndlessDate && Amount > 0;
        }
    }
}
