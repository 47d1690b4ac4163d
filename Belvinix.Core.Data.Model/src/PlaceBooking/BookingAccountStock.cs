/*
 * Ties an account stock to an ActivityBookingInfo and derives its name, activity state and status
 * text from that booking. GetStatus checks the stored booking status against the schedule window
 * at a given time and reports non-Free bookings as Expired once the window has ended.
 * BlocksClientDelete uses that time-based status, while CanChangeDate and CanSetUsing read the
 * stored status directly. ToString combines type, amount, Id, status and parent.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.PlaceBooking
{
    /// <summary>
    /// Объект, который обывают взаиморасчётом для бронирования активности
    /// </summary>
    [MapField("ActivityBookingInfoId", "ActivityBookingInfo.Id")]
    [Uploadable]
    public abstract class BookingAccountStock : AnonimousBookingAccountStock, IReprintableAccountStock
    {
        /// <summary>
        /// Новая версия места
        /// </summary>
        [Association(ThisKey = "ActivityBookingInfo.Id", OtherKey = "Id", CanBeNull = false)]
        [Relation]
        public abstract ActivityBookingInfo ActivityBookingInfo { get; set; }

        /// <summary>
        /// Время использования брона
        /// </summary>
        [MapField("ExpectedExitTime")]
        public abstract DateTime? ReprinTime { get; set; }

        /// <summary>
        /// Active requires three things: the base check passes, the schedule's SafeTo is later than
        /// DateTime.Now, and the status is Booked or AutoBooked. A Booked slot that ended yesterday
        /// is therefore inactive.
        /// </summary>
        [MapIgnore]
        public override bool IsActiveEx
        {
            get
            {
                var bookingStatus = this.ActivityBookingInfo.BookingStatus;
                return base.IsActiveEx && this.ActivityBookingInfo.ActivitySchedule.SafeTo > DateTime.Now &&
                    (bookingStatus == ActivityBookingInfoStatus.Booked || bookingStatus == ActivityBookingInfoStatus.AutoBooked);
            }
        }

        [MapIgnore]
        public override string Name
        {
            get
            {
                // The name is taken from the booking's Description, so ActivityBookingInfo and its
                // schedule and place must be set.
                return this.ActivityBookingInfo.Description;
            }

            // Assigned names are ignored.
            set
            {
            }
        }

        /// <summary>
        /// Представление объекта, как строки.
        /// </summary>
        /// <returns>Строковое представление.</returns>
        public override string ToString()
        {
            // The status is computed at DateTimeExtensions.LocalNow.
            return ToString(DateTimeExtensions.LocalNow);
        }

        /// <summary>
        /// Представление объекта, как строки.
        /// </summary>
        /// <returns>Строковое представление.</returns>
        public string ToString(DateTime statusTime)
        {
            // With no booking attached, the text shows " abi = null" instead of a status.
            string status = ActivityBookingInfo != null ? string.Format(" status = {0}", GetStatus(statusTime)) : " abi = null";
            string parent = null;
            var parentObj = GetParent();
            if (parentObj != null)
            {
                parent = "parent = " + parentObj.GetAuditName();
            }

            // The output reads like "[TypeName], Amount (#Id) status = X parent = Y", and the
            // parent part is empty when there is none.
            return string.Format("[{0}], {1} (#{2}){3} {4}", this.GetType().Name, Amount, this.Id, status, parent);
        }

        public ActivityBookingInfoStatus GetStatus(DateTime operationTime)
        {
            var abi = ActivityBookingInfo;
            if (abi != null)
            {
                var schedule = abi.ActivitySchedule;
                var scheduleFrom = schedule.From;
                // An open-ended schedule is treated as ending at TimePattern.Endless.EndlessDate.
                var scheduleTo = schedule.To.HasValue ? schedule.To.Value : TimePattern.Endless.EndlessDate;

                // Inside the half-open window [From, To) the stored status is returned unchanged.
                if (scheduleFrom <= operationTime && operationTime < scheduleTo)
                {
                    return abi.BookingStatus;
                }
                else if (scheduleTo < operationTime)
                {
                    // After the end, any non-Free status becomes Expired and Free stays Free. With
                    // To at 18:00, a Booked slot checked at 18:01 reports Expired.
                    return abi.BookingStatus != ActivityBookingInfoStatus.Free ? 
                        ActivityBookingInfoStatus.Expired : abi.BookingStatus;
                }
                else
                {
                    // This covers times before From and the exact moment of To. At 18:00 itself
                    // the stored status is returned.
                    return abi.BookingStatus;
                }
            }
            else
            {
                // Without a booking, the status is Free.
                return ActivityBookingInfoStatus.Free;
            }
        }

        public bool CanChangeDate()
        {
            // This reads the stored status, not GetStatus, so a Booked slot whose time has passed
            // still qualifies.
            return ActivityBookingInfo.BookingStatus == ActivityBookingInfoStatus.Booked;
        }

        [BLToolkit.Mapping.MapIgnore]
        public string Description
        {
            get
            {
                var bookingStatus = ActivityBookingInfo.BookingStatus;

                var bookingStatusStr = ALVITIA.Common.Caption.LocalizedEnumConverter.EnumToString(bookingStatus);

                // A Booked entry that is no longer active gets a dedicated resource text instead
                // of the localized status name.
                if (bookingStatus == ActivityBookingInfoStatus.Booked && !IsActiveEx)
                {
                    return Properties.Resources.BookingAccountStock_Description_EndedButNotUsed;
                }

                return bookingStatusStr;
            }
        }

        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // Only a status that is Booked at the given time blocks the delete. Once the schedule
            // has ended, GetStatus reports Expired and the delete is no longer blocked.
            // isTotalDelete is not consulted.
            switch (GetStatus(when))
            {
                case ActivityBookingInfoStatus.Booked:
                    return true;
            }

            return false;
        }

        public bool CanSetUsing()
        {
            // Only a stored status of Expired qualifies. A Booked slot reported as Expired by
            // GetStatus does not.
            return ActivityBookingInfo.BookingStatus == ActivityBookingInfoStatus.Expired;
        }
    }
}
