/*
 * Adds a rolling pass limit to a stock whose category supplies it: at most Passes entries per
 * period of Days days. PassesDone counts passes and TillDate ends the current period.
 * TryResetPasses starts a new period once TillDate is reached, and IncrementPasses resets when
 * needed before counting. CanPass evaluates a pass on a trial reset and then restores TillDate and
 * PassesDone.
 */
using System;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.Extensions.System;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Accounting
{
    public abstract class CategoriedPassLimitedAccountStockBase : AccountStock, IPassLimit
    {
        public IPassLimitPattern PassLimitPattern
        {
            // The category doubles as the limit pattern; a category that does not implement
            // IPassLimitPattern yields null here.
            get { return StockCategory as IPassLimitPattern; }
            set
            {
                // Only Category instances are accepted; null clears the category.
                var cat = value as Category;
                if (value != null && cat == null)
                {
                    throw new ArgumentException(value.GetType().FullName + " is not a Category");
                }

                StockCategory = cat;
            }
        }

        [MapIgnore]
        public bool IsLimited
        {
            // Both Days and Passes must be positive for a limit to apply; 0 passes or 0 days means
            // unlimited.
            get { return PassLimitPattern.Days > 0 && PassLimitPattern.Passes > 0; }
        }

        public abstract int PassesDone { get; set; }

        [MapIgnore]
        public int PassesLeft
        {
            // For Passes 3 and PassesDone 1 this gives 2; it goes negative once more passes are
            // done than allowed.
            get { return PassLimitPattern.Passes - PassesDone; }
        }

        public abstract DateTime? TillDate { get; set; }

        [MapIgnore]
        public string PassDescription
        {
            get
            {
                string message;
                CanPass(DateTimeExtensions.Now, out message);

                return message;
            }
        }

        public virtual bool CanPass(DateTime when, out string message)
        {
            // Inactive stocks fail before limits are checked, and unlimited ones always pass.
            if (!IsActive)
            {
                message = Properties.Resources.AccountStockNotActive;

                return false;
            }

            if (!IsLimited)
            {
                message = Properties.Resources.CategoriedPassLimitedAccountStockBase_CanPass_NoLimits;

                return true;
            }

            // Saved so the trial reset below can be undone, leaving the stock's values as they
            // were.
            DateTime? savedTillDate = TillDate;
            int savedPassesDone = PassesDone;

            // An expired or unset period is reset in place, so the answer reflects a fresh period:
            // with Days 7 and TillDate yesterday, TillDate becomes today's midnight plus 7 days
            // and PassesDone becomes 0.
            if (TillDate == null || TillDate < when)
            {
                TryResetPasses(when);
            }

            int passLeft = PassesLeft;

            // A pass needs at least one pass left and a time no later than TillDate; a null
            // TillDate makes the comparison false.
            bool result = passLeft > 0 && when <= TillDate;
            DateTime? till = TillDate;

            ITimeable timable = this as ITimeable;
            if (timable != null)
            {
                // For timed stocks, the displayed date is lowered to the stock's End when TillDate
                // lies after it.
                till = (till ?? timable.End) > timable.End ? timable.End : till;
            }

            message = string.Format(Properties.Resources.CategoriedPassLimitedAccountStockBase_CanPass_PassesLeftFormat, passLeft,
                till);

            // Member changes are rejected first, then each value is compared with the saved one
            // and reassigned if it still differs, so both values end as they were before the call,
            // including unaccepted changes.
            RejectMemberChanges("TillDate");
            RejectMemberChanges("PassesDone");
            if (TillDate != savedTillDate)
            {
                TillDate = savedTillDate;
            }

            if (PassesDone != savedPassesDone)
            {
                PassesDone = savedPassesDone;
            }

            return result;
        }

        /// <summary>Попытаться сбросить проходы по времени , не увеличивая счётчик.</summary>
        public void TryResetPasses(DateTime now)
        {
            // A missing TillDate starts at today's midnight, which is never after now, so the
            // period is then reset.
            if (TillDate == null)
            {
                TillDate = now.Date;
            }

            // An unexpired period is kept as is.
            if (TillDate > now)
            {
                return;
            }

            ResetPasses(now);
        }

        /// <summary>Попытаться сбросить проходы по времени , не увеличивая счётчик.</summary>
        public void TryResetPasses()
        {
            TryResetPasses(DateTimeExtensions.Now);
        }

        /// <summary>Сбросить проходы, не увеличивая счётчик.</summary>
        public void ResetPasses(DateTime now)
        {
            // Without a limit, TillDate and PassesDone are left as they are.
            if (!IsLimited)
            {
                return;
            }

            // The new period runs from now's midnight for Days days; at 15:00 with Days 7,
            // TillDate becomes seven days after today's midnight.
            TillDate = now.Date.AddDays(PassLimitPattern.Days);
            PassesDone = 0;
        }

        /// <summary>Сбросить проходы, не увеличивая счётчик.</summary>
        public void ResetPasses()
        {
            ResetPasses(DateTimeExtensions.Now);
        }

        /// <summary>Увеличивает счётчик проходов, при необходимости предварительно сбрасывая его</summary>
        public void IncrementPasses(DateTime now)
        {
            if (!IsLimited)
            {
                return;
            }

            // An expired period is renewed first, so the first pass of a new period leaves
            // PassesDone at 1.
            TryResetPasses(now);
            PassesDone = PassesDone + 1;
        }

        /// <summary>Увеличивает счётчик проходов, при необходимости предварительно сбрасывая его</summary>
        public void IncrementPasses()
        {
            IncrementPasses(DateTimeExtensions.Now);
        }
    }
}
