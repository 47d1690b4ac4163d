/*
 * Keeps a list of timing intervals, measured in minutes and laid end to end from zero, so each
 * interval starts where the previous one ends. Intervals enter through Append, which chains a
 * duration onto the last End, or through Add, which takes explicit minutes or two DateTime values
 * and rejects overlaps. The base Add and Insert are hidden and throw. A ListChanged handler
 * re-chains every interval through ReCalculate and validates items when the chain is still broken,
 * except for sleep schedules. Append, Add and ReCalculate detach that handler while they edit and
 * attach it again afterwards.
 */
namespace Belvinix.Core.Data.Model.ScheduleObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using Belvinix.Core.Data.Model.Base;

    using BLToolkit.EditableObjects;

    public class TimingIntervalCollection : StockList<TimingInterval>
    { 
        /* Time interval format in lists of time intervals:
         *  ┌───┬──Duration ────┬───┐
         * Start                  End
         */
        
        private bool _trackChangesInternal;

        public TimingIntervalCollection()
        {
            // The handler is attached here while the flag behind TrackChangesInternal is still
            // false, so the flag does not record this first subscription; the first false
            // assignment removes it.
            this.ListChanged += this.TimingIntervals_ListChanged;
        }

        /// <summary>
        /// Тип расписания.
        /// Изменения расписания "бодрствования" не влияют на расписание "сна"
        /// </summary>
        internal Common.ScheduleType ScheduleType { get; set; }

        /// <summary>
        /// After a list change, every interval is moved so durations are kept but gaps and overlaps
        /// disappear. If the chain then still fails IsValid, each interval is asked to validate
        /// itself.
        /// </summary>
        private void TimingIntervals_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Изменения расписания "бодрствования" не влияют на расписание "сна"
            if (this.ScheduleType == Common.ScheduleType.PersonSleep)
            {
                return;   
            }

            ReCalculate();

            if (!IsValid) // If still not valid
            {
                // Then validate all items
                foreach (TimingInterval interval in this)
                {
                    interval.Validate();
                }
            }
        }

        /// <summary>
        /// Comparison for Sort that orders intervals by ascending End; in a properly chained list
        /// this is also the order of Start.
        /// </summary>
        private int ByEndParam(TimingInterval x, TimingInterval y)
        {
            return x.End.CompareTo(y.End);
        }

        private bool TrackChangesInternal
        {
            get
            {
                return this._trackChangesInternal;
            }

            set
            {
                // Every assignment adds or removes one subscription regardless of the stored flag,
                // so each false must be followed by exactly one true, or the handler ends up
                // missing or running twice.
                if (value)
                {
                    this.ListChanged += this.TimingIntervals_ListChanged;
                }
                else
                {
                    this.ListChanged -= this.TimingIntervals_ListChanged;
                }

                this._trackChangesInternal = value;
            }
        }

        /// <summary>
        /// Add some duration to the end of collection
        /// </summary>
        public void Append(int duration)
        {
            // Delegates with a step and delta of 1.
            this.Append(duration, 1);
        }

        /// <summary>
        /// Add some duration to the end of collection with pause
        /// </summary>
        public void Append(int duration, int step)
        {
            this.Append(duration, step, 1);
        }
        
        /// <summary>
        /// Add some duration to the end of collection with pause, where added intervall
        /// (<paramref name="delta"/>)start with <paramref name="delta"/> from begin of period previous.
        /// </summary>
        public void Append(int duration, int step, int delta)
        {
            // Zero is allowed and yields an interval whose End equals its Start.
            if (duration < 0)
            {
                throw new ArgumentException("Duration is negative", "duration");
            }

            // The handler is detached so that adding the item does not start ReCalculate in the
            // middle of this edit.
            this.TrackChangesInternal = false;

            TimingInterval newInterval = Stock.CreateInstance<TimingInterval>();
            newInterval.Step = step;
            newInterval.Delta = delta;

            // If collection is empty
            if (this.Count == 0)
            {
                newInterval.SetStartProperty(0);
                newInterval.End = newInterval.Start + duration;

                base.Add(newInterval);
            }
            else
            {
                TimingInterval lastItem = this[this.Count - 1];
                // Example: if the last interval ends at 90, Append(30) adds an interval from 90 to
                // 120.
                newInterval.SetStartProperty(lastItem.End);
                newInterval.End = newInterval.Start + duration;

                base.Add(newInterval);
            }
            // Sorting by End keeps the chained order that ReCalculate and IsValid walk by index.
            this.Sort(this.ByEndParam);
            this.TrackChangesInternal = true;
        }

        /// <summary>
        /// Represents time interval with start/end in minutes relative to 
        /// current date.
        /// </summary>
        public void Add(int start, int end)
        {
            // Equal values are rejected, so every interval added here has a positive length.
            if (start >= end)
            {
                throw new ArgumentException("start >= end");
            }

            foreach (var timingInterval in this)
            {
                // Bounds are inclusive, so intervals that only touch still collide: with 0 to 60
                // present, adding 60 to 90 throws. The last two checks catch an existing interval
                // that lies wholly inside the new one.
                if (Between(start, timingInterval.Start, timingInterval.End) ||
                    Between(end, timingInterval.Start, timingInterval.End) ||
                    Between(timingInterval.Start, start, end) ||
                    Between(timingInterval.End, start, end))
                {
                    throw new InvalidOperationException(
                        string.Format(
                            "Попытка добавить интервал с {0} по {1}, пересекающийся с ранее добавленным с {2} по {3}",
                            start,
                            end,
                            timingInterval.Start,
                            timingInterval.End));
                }
            }

            this.TrackChangesInternal = false;

            TimingInterval newInterval = Stock.CreateInstance<TimingInterval>();
            newInterval.Start = start;
            newInterval.End = end;
            // The explicit positions last until the next ReCalculate run, which re-chains all
            // intervals from zero and keeps only their durations.
            base.Add(newInterval);
            this.Sort(this.ByEndParam);
            this.TrackChangesInternal = true;
        }

        /// <summary>
        /// Represents time interval with two time values
        /// </summary>
        public void Add(DateTime start, DateTime end)
        {
            // Minutes since midnight of start; the cast drops any fractional minute.
            int startMinutes = (int)(start - start.Date).TotalMinutes; // Для определения стартового интервала она необходима
            // The whole days between the two dates are added, so 22:00 to 02:00 the next day gives
            // 1320 and 120 + 1440 = 1560.
            int endMinutes = (int)((end - end.Date).TotalMinutes + (end.Date - start.Date).TotalMinutes);

            this.Add(startMinutes, endMinutes);
        }

        private static bool Between(int toCheck, int from, int to)
        {
            return toCheck >= from && toCheck <= to;
        }
        
        /// <summary>
        /// Rebuilds the chain in list order. The first interval is moved to start at zero, and each
        /// following one to start at its predecessor's End, with every interval keeping its
        /// Duration. Example: 10 to 40 and 50 to 95 become 0 to 30 and 30 to 75.
        /// </summary>
        protected void ReCalculate()
        {
            this.TrackChangesInternal = false;
            int count = this.Count;

            // This early return must re-attach the handler to match the detach above.
            if (count == 0)
            {
                this.TrackChangesInternal = true;
                return;
            }

            TimingInterval firstInterval = this[0];

            int duration = firstInterval.Duration;

            firstInterval.SetStartProperty(0);
            firstInterval.End = duration;

            for (int i = 0; i < this.Count - 1; i++)
            {
                TimingInterval currentInterval = this[i];
                TimingInterval nextInterval = this[i + 1];

                // Duration is read before the start moves, so the length kept is the one the
                // interval had before the move.
                int nextDuration = nextInterval.Duration;

                nextInterval.SetStartProperty(currentInterval.End);
                nextInterval.End = nextInterval.Start + nextDuration;
            }

            this.TrackChangesInternal = true;
        }
                
        /// <summary>
        /// True when the list is empty, or a single interval starts at zero with a positive length,
        /// or, with several intervals, each Start is not after its End and each next Start equals
        /// the previous End.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.Count == 0)
                {
                    return true;
                }

                if (this.Count == 1)
                {
                    return this[0].Start == 0 && this[0].End > this[0].Start;
                }

                for (int i = 0; i < this.Count - 1; i++)
                {
                    TimingInterval currentInterval = this[i];
                    TimingInterval nextInterval = this[i + 1];

                    if (currentInterval.Start > currentInterval.End)
                    {
                        return false;
                    }

                    if (nextInterval.Start != currentInterval.End)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        
        /// <summary>
        /// Always throws; intervals are placed only by Append or Add.
        /// </summary>
        [Obsolete("Use Append instead")]
        public new void Insert(int index, TimingInterval item)
        {
            throw new NotSupportedException("Use Append instead");
        }
        
        /// <summary>
        /// The item is looked up and removed by reference. If the list raises ListChanged for the
        /// removal, ReCalculate closes the gap it leaves.
        /// </summary>
        public void RemoveAt(int index)
        {
            TimingInterval item = this[index];
            this.Remove(item);
        }
        
        [Obsolete("Use Append instead")]
        public new void Add(TimingInterval item)
        {
            throw new NotSupportedException("Use Append instead");
        }

        public override void AcceptChanges()
        {
            // Sorting by End before the base commit makes the accepted order the chained order.
            this.Sort(this.ByEndParam);
            base.AcceptChanges();
        }

        public override void RejectChanges()
        {
            try
            {
                // Detaching keeps the rollback's own change events from re-chaining the restored
                // positions.
                this.ListChanged -= this.TimingIntervals_ListChanged;
                base.RejectChanges();
                // Restored items are sorted by Start; AcceptChanges then sorts them again by End
                // and commits the rolled-back state.
                this.Sort(ListSortDirection.Ascending, "Start");
                this.AcceptChanges();
            }
            finally
            {
                // The handler is re-attached even if the rollback throws.
                this.ListChanged += this.TimingIntervals_ListChanged;
            }
        }
    }
}
