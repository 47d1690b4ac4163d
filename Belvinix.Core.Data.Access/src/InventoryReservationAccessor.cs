/*
 * Reads and writes inventory reservations through the generic stock accessor. Besides key lookup
 * and identity insert, it can list the reservations still in force on a date: those not yet
 * redeemed whose order ends after that date. The date query attaches each reservation to its order
 * as rows are materialized. The overload without a DbManager runs the other one through Exec.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Procat.Reservation;
using Belvinix.Core.Data.Access.Base;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Доступ к бронированию инвентаря
    /// </summary>
    public abstract class InventoryReservationAccessor : StockDataAccess<InventoryReservation, InventoryReservationAccessor>
    {
        /// <summary>
        /// Выборка по id
        /// </summary>
        public override InventoryReservation SelectByKey(DbManager db, int id)
        {
            // Returns null when no reservation has this id.
            return db.GetTable<InventoryReservation>().FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Вставка
        /// </summary>
        public override int Insert(DbManager db, InventoryReservation newObj)
        {
            return InsertIndentity(db, newObj);
        }

        /// <summary>
        /// Обновление
        /// </summary>
        public override int Update(DbManager db, InventoryReservation obj)
        {
            return base.Update(db, obj);
        }

        /// <summary>
        /// Получить текущие бронирования на дату
        /// </summary>
        public List<InventoryReservation> Select(DbManager db, DateTime date)
        {
            // Runs for each joined row inside the projection, so every returned reservation has
            // been added to the order object built for its row.
            Func<ReservationOrder, InventoryReservation, InventoryReservation> bind = (o, i) =>
            {
                o.Add(i);
                return i;
            };

            // The comparison is strict: an order ending exactly at the given date is excluded, and
            // redeemed reservations are always left out.
            var query = from r in db.GetTable<InventoryReservation>()
                join o in db.GetTable<ReservationOrder>() on r.Owner.Id equals o.Id
                where o.DateTo > date
                      && !r.HasBeenRedeemed
                select bind(o, r);
            return query.ToList();
        }

        /// <summary>
        /// Получить текущие бронирования на дату
        /// </summary>
        public List<InventoryReservation> Select(DateTime date)
        {
            // Passes the DbManager-taking overload to Exec together with the date.
            return this.Exec(Select, date);
        }
    }
}
