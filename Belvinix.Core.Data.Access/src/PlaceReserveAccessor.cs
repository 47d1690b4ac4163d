/*
 * Reads, searches, inserts and deletes place reserves along with their activity booking infos
 * through BLToolkit. The search builds a LINQ filter from a PlaceReserveSearchRequest and runs it
 * with inlined parameters. It then loads the booking infos of every matching reserve in one more
 * query and attaches each one to its reserve. Insert writes the reserve and its booking infos in
 * one transaction. DeleteOrMarkDeleted first removes unused booking infos, then either deletes the
 * reserve or deactivates it. Overloads without a DbManager run the DbManager overloads through
 * Exec.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using System.Linq.Expressions;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.DataAccess;
using BLToolkit.Data.Linq;

namespace Belvinix.Core.Data.Access
{
    public abstract class PlaceReserveAccessor : StockDataAccess<PlaceReserve, PlaceReserveAccessor>
    {
        /// <summary>
        /// Returns null when no row has the id; otherwise the reserve's booking infos are loaded
        /// and the load state is set.
        /// </summary>
        public override PlaceReserve SelectByKey(DbManager db, int id)
        {
            var reserve = db.GetTable<PlaceReserve>().FirstOrDefault(_ => _.Id == id);

            if (reserve != null)
            {
                var abi = ActivityBookingInfoAccessor.CreateInstance(db);

                reserve.ActivityBookingInfos = new EditableList<ActivityBookingInfo>(abi.SelectForPlaceReserve(db, id));
                reserve.LoadState = StockLoadState.SwitchStatesOnLoaded;
            }

            return reserve;
        }

        public List<PlaceReserve> Select(DbManager db, PlaceReserveSearchRequest request)
        {
            // Makes BLToolkit write values into the SQL text instead of binding parameters; the
            // finally block turns this off again so the shared DbManager does not keep the
            // setting.
            db.InlineParameters = true;
            try
            {

                var table = db.GetTable<PlaceReserve>();
                Expression<Func<PlaceReserve, bool>> filter = null;

                if (request.Id.HasValue)
                {
                    filter = _ => _.Id == request.Id.Value;
                }

                if (!string.IsNullOrWhiteSpace(request.Email))
                {

                    Expression<Func<PlaceReserve, bool>> exp;
                    // Email and Phone share one CompareOption, so an unsupported option throws
                    // only when one of them is filled in.
                    switch (request.CompareOption)
                    {
                        case StringCompareOption.Equals:
                            exp = _ => _.Email == request.Email;
                            break;
                        case StringCompareOption.StartsWith:
                            exp = _ => _.Email.StartsWith(request.Email);
                            break;
                        case StringCompareOption.Contains:
                            exp = _ => _.Email.Contains(request.Email);
                            break;
                        case StringCompareOption.EndsWith:
                            exp = _ => _.Email.EndsWith(request.Email);
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    // The current filter is still null here when the request has no Id.
                    filter = ExpressionTreeExtensions.AndAlso(exp, filter);
                }

                if (!string.IsNullOrWhiteSpace(request.Phone))
                {

                    Expression<Func<PlaceReserve, bool>> exp;
                    switch (request.CompareOption)
                    {
                        case StringCompareOption.Equals:
                            exp = _ => _.Phone == request.Phone;
                            break;
                        case StringCompareOption.StartsWith:
                            exp = _ => _.Phone.StartsWith(request.Phone);
                            break;
                        case StringCompareOption.Contains:
                            exp = _ => _.Phone.Contains(request.Phone);
                            break;
                        case StringCompareOption.EndsWith:
                            exp = _ => _.Phone.EndsWith(request.Phone);
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    filter = ExpressionTreeExtensions.AndAlso(exp, filter);
                }

                // When no Id, Email or Phone criterion was given, the method returns an empty list
                // instead of reading every reserve; IsOnlyActive alone never starts a query.
                if (filter == null)
                {
                    return new List<PlaceReserve>();
                }

                if (request.IsOnlyActive)
                {
                    filter = ExpressionTreeExtensions.AndAlso<PlaceReserve>(_ => _.IsActive, filter);
                }

                var abiTable = db.GetTable<ActivityBookingInfo>();
                var q = table
                    .Where(filter);
                // Also requires at least one linked booking info that matches the status condition
                // and whose PreBookedTill is null or not earlier than the database's current
                // timestamp.
                if (request.IsOnlyActive)
                {
                    q = q.Where(_ => abiTable.Any(abi => abi.PlaceReserve.Id == _.Id && abi.BookingStatus == Belvinix.Common.ActivityBookingInfoStatus.CancelWithWriteoff
                                                        && (abi.PreBookedTill == null || abi.PreBookedTill >= Sql.CurrentTimestamp)));
                }

                // The query runs here, with results in ascending Id order.
                var res = q.OrderBy(_ => _.Id).ToList();

                // Loads all booking infos for the found reserves in one query and does not query
                // once per reserve; for example, reserves 3 and 7 yield one query filtered on ids
                // 3 and 7.
                if (res.Count > 0)
                {
                    var rIds = res.Select(a => a.Id).ToList();
                    var abis = from abi in abiTable
                               where rIds.Contains(abi.PlaceReserve.Id)
                               select new { rId = abi.PlaceReserve.Id, abi = abi };

                    var dd = res.ToDictionary(a => a.Id);

                    foreach (var o in abis.ToList())
                    {
                        // Looks up the owning reserve by Id and hands it the booking info through
                        // the reserve's Add method.
                        dd[o.rId].Add(o.abi);

                    }

                }
                return res;
            }
            finally
            {
                db.InlineParameters = false;
            }
        }

        public List<PlaceReserve> Select(PlaceReserveSearchRequest request)
        {
            return this.Exec((db, ad) => Select(db, ad), request);
        }

        public List<PlaceReserve> SelectAllWithActivityBookingInfos()
        {
            return this.Exec(SelectAllWithActivityBookingInfos);
        }

        /// <summary>
        /// Uses two queries whatever the row count: all reserves, then every booking info that has
        /// a reserve link. MapResultSets then matches the two sets in memory by their relation.
        /// </summary>
        public List<PlaceReserve> SelectAllWithActivityBookingInfos(DbManager db)
        {
            var prs = db.GetTable<PlaceReserve>().ToList();

            var abis = db.GetTable<ActivityBookingInfo>()
                .Where(_ => _.PlaceReserve.Id != null)
                .ToList();

            RelationsHelper.MapResultSets(db.MappingSchema, typeof (PlaceReserve), prs, 
                typeof (ActivityBookingInfo), abis);

            return prs;
        }


        /// <summary>
        /// Everything runs in one transaction. The return value is one for the reserve plus one for
        /// each booking info, so a reserve with 3 booking infos returns 4.
        /// </summary>
        public override int Insert(DbManager db, PlaceReserve newObj)
        {
            Func<int> foo = () =>
            {
                var count = 0;

                InsertIndentity(db, newObj);
                count++;

                var lst = newObj.ActivityBookingInfos;

                var act = ActivityBookingInfoAccessor.CreateInstance(db);
                foreach (var abi in lst)
                {
                    // Links each booking info to the reserve that was just inserted before it is
                    // saved.
                    abi.PlaceReserve = newObj;

                    // A positive Id marks a booking info that already exists, so it is updated;
                    // any other Id is inserted.
                    if (abi.Id > 0)
                        act.Update(abi);
                    else
                        act.Insert(abi);
                    count++;

                    // AcceptChanges takes the saved values as the new baseline for the editable
                    // object.
                    abi.AcceptChanges();
                }

                newObj.AcceptChanges();

                return count;
            };

            return this.InternalTransaction(db, foo);
        }


        /// <summary>
        /// Возвращает true если удалена, false если помечена на удаление
        /// </summary>
        public bool DeleteOrMarkDeleted(PlaceReserve placeReserve)
        {
            return this.Exec((db, pr) => DeleteOrMarkDeleted(db, pr), placeReserve);
        }

        /// <summary>
        /// Unused booking infos are deleted first, so the count below includes only those still in
        /// use. If any remain, the reserve is set inactive and updated, and the method returns
        /// false. Otherwise the reserve is deleted and the method returns true.
        /// </summary>
        private bool DeleteOrMarkDeleted(DbManager db, PlaceReserve placeReserve)
        {
            return this.InternalTransaction(db, () =>
            {
                ActivityBookingInfoAccessor.CreateInstance().DeleteUnusedByReserve(db, placeReserve);

                var all = db.GetTable<ActivityBookingInfo>().Count(_ => _.PlaceReserve.Id == placeReserve.Id);
                if (all > 0)
                {
                    placeReserve.IsActive = false;
                    Update(db, placeReserve);
                    return false;
                }

                Delete(db, placeReserve);
                return true;
            });
        }
    }

    /// <summary>
    /// Search criteria for Select. A default value leaves Id, Email and Phone unset, so Select
    /// returns an empty list.
    /// </summary>
    public struct PlaceReserveSearchRequest
    {
        public int? Id;
        public string Email;
        private string _phone;
        public bool IsOnlyActive;
        public StringCompareOption CompareOption;

        public string Phone
        {
            get { return _phone; }
            // Every assigned phone goes through TryNormalizePhone with region "RU" before it is
            // stored.
            set { _phone = StockHelper.TryNormalizePhone(value, "RU"); }
        }
    }
}
#pragma warning restore 1591
