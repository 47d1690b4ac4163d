/*
 * Reads, creates and closes resource bookings, holds short pre-booking locks on stock rows, and
 * hands out and takes back locker keys. Bookings are fetched per owner account and stock type
 * through BookingAccessor, then filtered in memory: a booking is matched by target id or by a span
 * covering a given time, and a span with no end marks it as open. Start and Book build a new open
 * span through GetStartBooking, then insert the booking if it was never committed or update it
 * otherwise. GetFirstFree pairs an accessor lookup with BlockResource and asks again when the lock
 * fails. Key giving checks, through the span's client account, that the client currently holds the
 * locker.
 */
using BLToolkit.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc.Extensions.System;
using BLToolkit.Reflection.Extension;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Resources;
using BLToolkit.DataAccess;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access.Base;

namespace Belvinix.Core.Data.Access
{
    public static class ResourceBookingHelper
    {
        #region Booking

        /// <summary>
        /// Loads every booking of the given owner and stock type; the other overloads filter this
        /// list in memory, so each call costs one accessor round trip.
        /// </summary>
        public static List<Booking> GetBookingList(SuperAccount stuff, StockName name)
        {
            return BookingAccessor.CreateInstance().SelectAll(stuff, name);
        }


        public static Booking GetBooking(SuperAccount stuff, StockName name, DateTime time)
        {
            return GetBooking(GetBookingList(stuff, name), time);

        }

        /// <summary>
        /// Returns the first booking, in list order, whose IsBooked reports the time as taken; null
        /// for an empty list or when nothing matches.
        /// </summary>
        public static Booking GetBooking(List<Booking> b, DateTime time)
        {
            foreach (Booking booking in b)
            {
                if (booking.IsBooked(time))
                {
                    return booking;
                }
            }
            return null;
        }

        /// <summary>
        /// A booking counts as open when any of its spans has no To value; the first such booking
        /// in list order is returned, or null.
        /// </summary>
        public static Booking GetOpenBooking(List<Booking> b)
        {
            foreach (Booking booking in b)
            {
                if (booking.Spans.Where(a => !a.To.HasValue).FirstOrDefault()!=null)
                {
                    return booking;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a span at now and saves its booking, passing a null DbManager straight to
        /// BookingAccessor.CreateInstance; returns false without saving when GetStartBooking
        /// refuses.
        /// </summary>
        public static bool Start(ResourceCount rc, DateTime now)
        {
            BookingSpan span;
            if (!GetStartBooking(rc, now, out span)) return false;
            InsertOrUpdate(null, span.Booking);
            return true;
        }

        /// <summary>
        /// Chooses insert for a booking not yet committed, such as one just made by
        /// Stock.CreateInstance in GetStartBooking, and update for one already stored.
        /// </summary>
        public static void InsertOrUpdate(DbManager db, Booking booking)
        {
            var table = BookingAccessor.CreateInstance(db);
            if (booking.IsNotCommitted)
                table.Insert(booking);
            else
                table.Update(booking);
        }

        /// <summary>
        /// Finds or creates the booking for a resource and prepares, without saving, an open span
        /// starting at now. For an operatable owner the booking comes from the owner's list after
        /// the conflict check; otherwise it is loaded by target. With no booking, a new one is
        /// created for the resource. Returns false, with span null, when the start is refused.
        /// </summary>
        public static bool GetStartBooking(ResourceStockBase rc, DateTime now, out BookingSpan span)
        {
            span = null;
            Booking rb;
            if (rc.Owner.IsOperatable)
            {
                if (!GetSuperAccountBooking(rc, now, out rb))
                {
                    return false;
                }
            }
            else
            {
                rb = BookingAccessor.CreateInstance().SelectByTarget(rc);
            }
            if (rb == null)
            {
                rb = Stock.CreateInstance<Booking>();
                rb.Target = rc;
            }
            // A booking already taken at now is accepted again only when CanCross is set.
            if (rb.IsBooked(now) && !rb.CanCross)
            {
                return false;
            }
            span = BookingSpan.CreateInstance();
            span.From = now;
            // A null To marks the span open; Book overwrites it with the requested end, and Stop
            // fills it later.
            span.To = null;
            span.Booking = rb;
            return true;
        }

        /// <summary>
        /// Only the first booking in the owner's list that is taken at now is checked: if its
        /// CanCross is false the start is refused, even though it may belong to another resource of
        /// the same type. Otherwise rb is this resource's booking from the same list, or null so
        /// the caller creates one.
        /// </summary>
        private static bool GetSuperAccountBooking(ResourceStockBase rc, DateTime now, out Booking rb)
        {
            List<Booking> bookings = GetBookingList(rc.Owner, rc.StockType);
            rb = null;
            Booking booking = GetBooking(bookings, now);
            if ((booking != null) && (!booking.CanCross))
            {
                return false;
            }
            rb = GetBooking(rc, bookings);
            return true;
        }

        /// <summary>
        /// Closes the first open span at stop and saves the booking; with no open span it returns
        /// false and saves nothing, so a second call on the same booking does nothing.
        /// </summary>
        public static bool Stop(Booking b, DateTime stop)
        {
            var span = b.Spans.Where(a => !a.To.HasValue).FirstOrDefault();
            if (span == null) return false;
            span.To = stop;
            BookingAccessor.CreateInstance().Update(b);
            return true;
        }

        /// <summary>
        /// Matches TargetId against the resource Id; returns the first match in list order, or
        /// null.
        /// </summary>
        public static Booking GetBooking(ResourceStockBase rc, List<Booking> b)
        {
            return        b.Where(a => a.TargetId == rc.Id).FirstOrDefault();



        }
        public static Booking GetBooking(ResourceStockBase rc)
        {
            return GetBooking(rc, GetBookingList(rc.Owner, rc.StockType));
        }

        #endregion

        #region Anything

        /// <summary>
        /// Returns true when some non-crossable booking of the resource's owner and stock type is
        /// taken at from or at to. Only the two endpoints are tested, and bookings of other
        /// resources of that type count as well.
        /// </summary>
        public static bool IsBookingEnabled(ResourceStockBase resourceCount, DateTime from, DateTime to)
        {
            var bookings = GetBookingList(resourceCount.Owner, resourceCount.StockType)
                .Where(a => !a.CanCross)
                .ToList()
                .Where(a => a.IsBooked(from) || a.IsBooked(to))
                .ToList();
            return bookings.Count != 0;
        }

        #endregion

        #region Block/Unblock

        /// <summary>
        /// Sets a pre-booking lock on the resource row: PreBookedUserId becomes userId and
        /// PreBookedTill becomes the database's current timestamp plus minutes. Non-null
        /// PreBookedTill and PreBookedUserId values on the passed object are added as conditions,
        /// so the update applies only while the row still holds what was read earlier. Example: the
        /// object was read with PreBookedUserId 7 and another user has since set 9, so no row
        /// matches and false is returned. A null field adds no condition.
        /// </summary>
        public static bool BlockResource(ResourceStockBase resource, int userId, int minutes = 5)
        {
            var mysource = from _ in new DataContext().GetTable<ResourceStockBase>() where _.Id == resource.Id select _;
            if (resource.PreBookedTill != null)
                mysource = mysource.Where(_ => _.PreBookedTill == resource.PreBookedTill);
            if (resource.PreBookedUserId != null)
                mysource = mysource.Where(_ => _.PreBookedUserId == resource.PreBookedUserId);
            var x = mysource
                .Set(_ => _.PreBookedTill, Sql.DateAdd(Sql.DateParts.Minute, minutes, Sql.CurrentTimestamp2))
                .Set(_ => _.PreBookedUserId, userId)
                .Update();
            return x > 0;
        }

        /// <summary>
        /// Clears both pre-booking fields under the same row conditions as BlockResource; returns
        /// true when a row was changed.
        /// </summary>
        public static bool UnblockResource(ResourceStockBase resource, int userId)
        {
            var mysource = from _ in new DataContext().GetTable<ResourceStockBase>() where _.Id == resource.Id select _;
            if (resource.PreBookedTill != null)
                mysource = mysource.Where(_ => _.PreBookedTill == resource.PreBookedTill);
            if (resource.PreBookedUserId != null)
                mysource = mysource.Where(_ => _.PreBookedUserId == resource.PreBookedUserId);
            var x = mysource
                .Set(_ => _.PreBookedTill, default(DateTime?))
                .Set(_ => _.PreBookedUserId, default(int?))
                .Update();
            return x > 0;
        }

        #endregion

        #region Booking interface functions

        /// <summary>
        /// Works like Start, but the span ends at to (null leaves it open), and the save runs on a
        /// DbManager that is disposed right after.
        /// </summary>
        public static bool Book(ResourceStockBase resource, DateTime from, DateTime? to)
        {
            BookingSpan span = null;
            if (!GetStartBooking(resource, from, out span)) return false;
            span.To = to;
            using (var db = new DbManager())
                InsertOrUpdate(db, span.Booking);
            return true;
        }
        public static ResourceStockBase GetFirstFree(Resource target, DateTime atTime, DateTime toTime, SuperAccount owner, int userId, params StockName[] targets)
        {
            return GetFirstFree(target, atTime, toTime, owner, userId, null, targets);
        }

        /// <summary>
        /// Asks the accessor for a free resource and tries to lock it for userId for five minutes.
        /// When the lock fails, it repeats the whole lookup recursively; null is returned as soon
        /// as the accessor finds nothing.
        /// </summary>
        public static ResourceStockBase GetFirstFree(Resource target, DateTime atTime, DateTime toTime, SuperAccount owner, int userId, int? number, params StockName[] targets)
        {
            var a = BookingAccessor.CreateInstance()
                .GetFirstFree(target, atTime, toTime, owner, number, targets);
            if (a == null) return null;
            if (!BlockResource(a, userId, minutes: 5))
                return GetFirstFree(target, atTime, toTime, owner, userId, number, targets);
            return a;
        }

        public static List<BookingSpan> GetBookingHistory(ResourceStockBase clientResource)
        {
            return BookingAccessor.CreateInstance()
                .GetBookingHistory(clientResource);
        }

        /// <summary>
        /// Picks the client's latest span by From among those the accessor selects, loads its
        /// booking through a join with the target row, attaches the span to the booking's Spans and
        /// calls AcceptChanges, then returns the booked stock row loaded by TargetId. Returns null,
        /// with span null, when no span matches. All queries share one DbManager.
        /// </summary>
        public static ResourceStockBase GetLastBookingSpan(SuperAccount client, Resource category,
            DateTime? from, DateTime? to, StockName target, out BookingSpan span)
        {
            using (var dm = new DbManager())
            {
                span = null;
                var spans = BookingAccessor.CreateInstance().SelectSpansForClient(dm, client, category, from, to, target);
                if (spans.Count == 0)
                    return null;
                span = spans.OrderByDescending(a => a.From).First();
                var bookingId = span.Booking.Id;
                var booking = (from a in dm.GetTable<ResourceStockBase>()
                         join b in dm.GetTable<Booking>() on a.Id equals b.TargetId
                         where b.Id == bookingId
                         select b).First();
                booking.Spans.Add(span);
                booking.AcceptChanges();
                // The row is loaded through the AccountStock accessor and cast here; GiveKey casts
                // it further to Locker.
                return (ResourceStockBase)StockDataAccess<AccountStock, AccountStockAccessor>.CreateInstance()
                    .SelectByKey(dm, booking.TargetId);
            }
        }

        /// <summary>
        /// Finds the span for a locker name and end time and returns the booked row as a Locker;
        /// null when no span is found.
        /// </summary>
        public static Locker GetLastBookingSpan(string name, DateTime end, out BookingSpan span)
        {
            using (var dm = new DbManager())
            {
                var a = BookingAccessor.CreateInstance();
                span = a.SelectSpanForLocker(dm, name, end);
                if (span == null) return null;
                return (Locker)StockDataAccess<AccountStock, AccountStockAccessor>.CreateInstance()
                    .SelectByKey(dm, span.Booking.TargetId);
            }
        }

        public static bool IsFree(BookingSpan excludeSpan, DateTime from, DateTime to)
        {
            return BookingAccessor.CreateInstance().IsFree(excludeSpan, from, to);
        }


        #endregion

        #region Key giving

        /// <summary>
        /// For each locker type with UseKeys, finds the client's latest span around now and tries
        /// to give that locker's key. Messages from successful gives are joined with CRLF, and
        /// failure messages are dropped. If no key was given, a fixed message saying the client has
        /// no occupied lockers with keys replaces them.
        /// </summary>
        public static bool GiveKey(SuperAccount client, out string msg)
        {
            var tt = StockDataAccess<LockerType, LockerTypeAccessor>.CreateInstance().SelectAll()
                .Where(a => a.UseKeys).ToList();
            BookingSpan span;
            var any = false;
            msg = string.Empty;
            foreach (var t in tt)
            {
                // The time is read on every pass, so each lookup uses equal from and to values
                // taken at that iteration.
                var now = DateTimeExtensions.Now;
                var l = GetLastBookingSpan(client, t, now, now, StockName.Locker, out span);
                if (l == null) continue;
                var m = string.Empty;
                if (GiveKey(client, (Locker)l, out m))
                {
                    msg += (string.IsNullOrEmpty(msg) ? "" : "\r\n") + m;
                    any = true;
                }
            }
            if (!any)
                msg = "У клиента нет занятых шкафчиков с ключом";
            return any;
        }

        /// <summary>
        /// Refuses when another client holds the key or the locker is not booked by this client
        /// now; a key already held by the same client passes and is saved again.
        /// </summary>
        public static bool GiveKey(SuperAccount client, Locker l, out string msg)
        {
            if (l.KeyOwnerId != null && (l.KeyOwnerId != client.Id))
            {
                msg = "Ключ уже выдан другому клиенту";
                return false;
            }
            if (!IsBookedBy(client, l, DateTimeExtensions.Now))
            {
                msg = l.Name + " не забронирован клиентом";
                return false;
            }
            l.KeyOwnerId = client.Id;
            StockDataAccess<Locker, LockerAccessor>.CreateInstance().Update(l);
            msg = "Выдан ключ от " + l.Name;
            return true;
        }

        /// <summary>
        /// True when the resource's booking has a span at now whose client account stock, reloaded
        /// by id, is owned by the client. False when there is no booking, no span at now, or the
        /// account is not found.
        /// </summary>
        public static bool IsBookedBy(SuperAccount client, ResourceStockBase rc, DateTime now)
        {
            Booking selectByTarget = GetBooking(rc);
            if (selectByTarget == null)
                return false;
            var span = selectByTarget.GetSpan(now);
            if (span == null)
                return false;
            AccountStock clientAcc = StockDataAccess<AccountStock, AccountStockAccessor>.CreateInstance().SelectByKey(span.ClientAccountStock.Id);
            return clientAcc != null && clientAcc.Owner.Id == client.Id;
        }

        /// <summary>
        /// Takes back every locker key the client holds: lists their names under a singular or
        /// plural header, one per line, then clears KeyOwnerId. Returns false with a message when
        /// the client holds no key.
        /// </summary>
        public static bool GetKey(SuperAccount client, out string msg)
        {
            var ll = StockDataAccess<Locker, LockerAccessor>.CreateTable()
                .Where(_ => _.KeyOwnerId == client.Id && _.StockType == StockName.Locker).ToList();

            if (ll.Count == 0)
            {
                msg = "Клиенту не выдавался ключ";
                return false;
            }
            var sb = new System.Text.StringBuilder();
            sb.AppendLine(ll.Count > 1 ? "Возвращены ключи от:" : "Возвращен ключ от:");
            foreach (var l in ll)
            {
                sb.AppendLine(l.Name);
            }
            msg = sb.ToString();
            // The clearing runs as one database update with the same filter, not row by row over
            // the loaded list.
            StockDataAccess<Locker, LockerAccessor>.CreateTable()
                .Where(_ => _.KeyOwnerId == client.Id && _.StockType == StockName.Locker)
                .Set(_ => _.KeyOwnerId, default(int?))
                .Update();
            return true;
        }
        #endregion
    }
}
