/*
 * Loads reservation orders with their owning account and reservation detail rows, and saves an
 * order together with its details inside one transaction. Bulk reads filter orders by a predicate,
 * join owners, index the orders by Id, then fetch the details for all those Ids in one query and
 * attach each detail to its order with its target stock. Lookups by key or by code share one
 * helper that takes the first joined match and loads its details. Inserts write the order before
 * its details so the details can carry its Id; updates write each detail before the order row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Procat.Reservation;

using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
	public abstract class ReservationOrderAccessor : StockDataAccess<ReservationOrder, ReservationOrderAccessor>
	{
        public List<ReservationOrder> SelectAll(DateTime dateFrom, DateTime dateTo)
        {
            // Overlap test with inclusive bounds: an order from day 5 to day 10 matches a query
            // for days 10 to 20, because DateTo 10 >= 10 and DateFrom 5 <= 20.
            System.Linq.Expressions.Expression<Func<ReservationOrder, bool>> orderPredicate = order => order.DateTo >= dateFrom && order.DateFrom <= dateTo;

            // Exec is given the DbManager overload below together with the date predicate.
            return this.Exec(SelectAll, orderPredicate);
        }

        public List<ReservationOrder> SelectAll()
        {
            return this.Exec(SelectAll);
        }

        public override List<ReservationOrder> SelectAll(BLToolkit.Data.DbManager db)
        {
            // A constant-true predicate, so every order is loaded along with its owner and
            // details.
            return this.SelectAll(db, _ => true);
        }

        public List<ReservationOrder> SelectAll(BLToolkit.Data.DbManager db, System.Linq.Expressions.Expression<Func<ReservationOrder, bool>> orderPredicate)
		{
            var ordersQuery = db.GetTable<ReservationOrder>().Where(orderPredicate);

            var superAccountQuery = db.GetTable<SuperAccount>();
            // AsEnumerable turns this into an in-memory join: the filtered orders are read, and
            // the whole SuperAccount table is enumerated as the inner sequence. It is an inner
            // join, so an order whose Owner.Id matches no account is dropped. ToDictionary throws
            // if two joined rows share an order Id.
            var joinedOrders = ordersQuery.AsEnumerable().Join(superAccountQuery, order => order.Owner.Id, owner => owner.Id, (order, owner) =>
                                                    {
                                                        if (order != null)
                                                        {
                                                            order.Owner = owner;
                                                        }
                                                        return order;
                                                    })
                                          .ToDictionary(a => a.Id);
            var orderIds = joinedOrders.Select(a => a.Key).ToList();

            // With no orders the method returns an empty list here and never runs the detail
            // query.
            if (!orderIds.Any())
            {
                return joinedOrders.Select(a => a.Value).ToList();
            }

            // One query fetches the reservations of all loaded orders, matched by Owner.Id against
            // the collected order Ids.
            var reservationDetailsQuery = db.GetTable<InventoryReservation>().Where(_ => orderIds.Contains(_.Owner.Id));

            // Sets TargetStock only when both rows exist, and pairs the reservation with its
            // owning order Id so it can be routed into the dictionary afterwards.
            Func<InventoryReservation, InventoryBase, int, KeyValuePair<int, InventoryReservation>> bind2 = (r,i,id) =>
                    {
                        if (r != null && i != null)
                        {
                            r.TargetStock = i;
                        }
                        return new KeyValuePair<int, InventoryReservation>(id, r);
                    };
            // A left join: a reservation whose TargetStockId matches no inventory row is still
            // returned, and its TargetStock is left unset by bind2.
            var join2 = from reservation in reservationDetailsQuery
                        join targetStock in db.GetTable<InventoryBase>() on reservation.TargetStockId equals targetStock.Id into g2
                        from targetStock in g2.DefaultIfEmpty()
                        select bind2(reservation, targetStock, reservation.Owner.Id);

            foreach (var d in join2.ToList())
            {
                var orderId = d.Key;
                ReservationOrder order;
                // A detail is attached only if its order is in the dictionary; any other detail is
                // skipped.
                if (joinedOrders.TryGetValue(orderId, out order))
                {
                    var detail = d.Value;
                    order.Add(detail);
                }
            }

            return joinedOrders.Values.ToList();
		}

        /// <summary>
        /// Uses only inner joins, so orders without details are left out. One entry is produced for
        /// each order-detail row: an order with three details yields three entries, and each entry
        /// has exactly one detail added.
        /// </summary>
        public List<ReservationOrder> SelectAllTest(BLToolkit.Data.DbManager db, System.Linq.Expressions.Expression<Func<ReservationOrder, bool>> orderPredicate)
        {
            var ordersQuery = db.GetTable<ReservationOrder>().Where(orderPredicate);
            var superAccountQuery = db.GetTable<SuperAccount>();
            var orderWithOwnerQuery = ordersQuery.Join(superAccountQuery, order => order.Owner.Id, owner => owner.Id, (order, owner) =>
                                                                                                                new
                                                                                                                    {
                                                                                                                        order = order,
                                                                                                                        owner = owner
                                                                                                                    });
            var reservationDetailsQuery = db.GetTable<InventoryReservation>();
            var orderWith2Details = orderWithOwnerQuery.Join(reservationDetailsQuery, _ => _.order.Id, r => r.Owner.Id, (a, r) =>
                                                                                                                new
                                                                                                                    {
                                                                                                                        owner = a.owner,
                                                                                                                        order = a.order,
                                                                                                                        r = r
                                                                                                                    });
            var orders = orderWith2Details.AsEnumerable().Select(a =>
                                                                    {
                                                                        var order = a.order;
                                                                        order.Owner = a.owner;
                                                                        order.Add(a.r);
                                                                        return order;
                                                                    }).ToList();
            return orders;
        }

		public override ReservationOrder SelectByKey(BLToolkit.Data.DbManager db, int id)
		{
            // Matches on the primary key, so the helper's FirstOrDefault receives at most one row.
            System.Linq.Expressions.Expression<Func<ReservationOrder, bool>> orderPredicate = ord => ord.Id == id;

            return this.SelectByCondition(db, orderPredicate);
		}

		public ReservationOrder SelectByCode(BLToolkit.Data.DbManager db, string scancode)
		{
            // Matches on Code; if several orders share a code, the helper keeps only the first row
            // returned.
            System.Linq.Expressions.Expression<Func<ReservationOrder, bool>> orderPredicate = ord => ord.Code == scancode;

            return this.SelectByCondition(db, orderPredicate);
		}

        /// <summary>
        /// Returns null for a null predicate, for no matching order, or when the order's owner has
        /// no account row, because the join is inner. Otherwise it assigns the owner, appends the
        /// details from a second query and marks the order Detailed.
        /// </summary>
        private ReservationOrder SelectByCondition(BLToolkit.Data.DbManager db, System.Linq.Expressions.Expression<Func<ReservationOrder, bool>> orderPredicate)
        {
            if (orderPredicate == null)
            {
                return null;
            }

            var ordersQuery = db.GetTable<ReservationOrder>().Where(orderPredicate);
            var superAccountQuery = db.GetTable<SuperAccount>();
            var joinedOrders = ordersQuery.Join(superAccountQuery, ord => ord.Owner.Id, own => own.Id, (ord, own) =>
                                                                                                            new
                                                                                                                {
                                                                                                                    ord = ord,
                                                                                                                    own = own
                                                                                                                })
                                          .AsEnumerable()
                                          .Select(a =>
                                                      {
                                                          // Owner is replaced with the fully loaded account,
                                                          // not the key-only reference.
                                                          a.ord.Owner = a.own;
                                                          return a.ord;
                                                      });
            var order = joinedOrders.FirstOrDefault();

            if (order != null)
            {
                var details = db.GetTable<InventoryReservation>().Where(_ => _.Owner.Id == order.Id).ToList();
                order.Details.AddRange(details);
                order.LoadState = StockLoadState.Detailed;
            }

            return order;
        }

        public int InsertWithDetails(ReservationOrder order)
        {
            return this.Exec(this.InsertWithDetails, order);
        }

        /// <summary>
        /// The whole insert runs in InternalTransaction, so the order and its details are meant to
        /// be written as a unit.
        /// </summary>
        public int InsertWithDetails(BLToolkit.Data.DbManager db, ReservationOrder order)
        {
            return this.InternalTransaction(db, () =>
                {
                    // The order is inserted first; its Id, read after this call, is then written
                    // into each detail's Owner.Id.
                    this.InsertIndentity(db, order);
                    var ownerObjId = order.Id;
                    // Starts at 1 and rises once per detail, so the result is the detail count
                    // plus one: an order with two details returns 3.
                    var countDetail = 1;
                    var detailAccessor = InventoryReservationAccessor.CreateInstance(db);
                    foreach (var detail in order.Details)
                    {
                        detail.Owner.Id = ownerObjId;

                        detail.LoadState = StockLoadState.Inserted;
                        detailAccessor.Insert(db, detail);
                        countDetail++;
                    }

                    order.LoadState = StockLoadState.Inserted;
                    // Accepts changes only after the order and all its details have been inserted.
                    order.AcceptChanges();
                    return countDetail;
                });
        }
	    
        /// <summary>
        /// Details are updated one by one before the order row. Each is cast to
        /// InventoryReservation, and only base.Update's result is returned; the detail results are
        /// discarded.
        /// </summary>
        public override int Update(BLToolkit.Data.DbManager db, ReservationOrder order)
        {
            Func<int> orderTransaction = () =>
            {
                var detailAccessor = InventoryReservationAccessor.CreateInstance(db);
                foreach (var detail in order.Details)
                {
                    detailAccessor.Update(detail as InventoryReservation);
                }

                return base.Update(db, order);
            };

            // Runs the detail updates and the order update together inside InternalTransaction on
            // the same DbManager.
            return this.InternalTransaction(db, orderTransaction);
        }
	}
}
