/*
 * Reads and writes inventory reservation limits and fills in each limit's ProcatCategory with the
 * full category row. Key lookup does this with a second query by category id. The search by size,
 * display name and category does it with a join. Both return null when no limit matches.
 */
using System.Linq;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Procat.Reservation;
using Belvinix.Core.Data.Access.Base;
using BLToolkit.Data;
using NLog;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Доступ к лимитам бронирования инвентаря
    /// </summary>
    public abstract class InventoryReservationLimitAccessor : StockDataAccess<InventoryReservationLimit, InventoryReservationLimitAccessor>
    {
        public override InventoryReservationLimit SelectByKey(DbManager db, int id)
        {
            // A null result ends the lookup before the category is read.
            var limit = db.GetTable<InventoryReservationLimit>().FirstOrDefault(_ => _.Id == id);
            if (limit == null)
                return null;

            // The limit's ProcatCategory must be non-null here. If no category row has that id,
            // ProcatCategory becomes null.
            limit.ProcatCategory = db.GetTable<ProcatCategory>().FirstOrDefault(_ => _.Id == limit.ProcatCategory.Id);
            return limit;
        }


        public InventoryReservationLimit Select(string size, string name, int categoryId)
        {
            return this.Exec(Select, size, name, categoryId);
        }

        public InventoryReservationLimit Select(DbManager db, string size, string name, int categoryId)
        {
            // All three criteria must match. Size and name are compared in the query as given.
            var query = from l in db.GetTable<InventoryReservationLimit>()
                join c in db.GetTable<ProcatCategory>() on l.ProcatCategory.Id equals c.Id
                where l.ProcatCategory.Id == categoryId
                      && l.Size == size
                      && l.DisplayName == name
                select new
                {
                    l, c
                };
            // AsEnumerable moves the category assignment into memory, because the query cannot
            // perform it. Without an ordering, the first of several matching limits is whichever
            // row the database returns first.
            return query.AsEnumerable()
                .Select(
                    a =>
                    {
                        a.l.ProcatCategory = a.c;
                        return a.l;
                    })
                .FirstOrDefault();
        }

        public override int Insert(DbManager db, InventoryReservationLimit newObj)
        {
            return InsertIndentity(db, newObj);
        }
    }
}
