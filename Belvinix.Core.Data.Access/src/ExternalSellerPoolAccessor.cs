/*
 * Stores and reads external seller data pools. Insert gives each pool its own id, computed from
 * the table's current maximum inside a transaction, and undoes both the row and the id on failure.
 * The read methods project only the columns they need, so listing pools leaves out the Data
 * payload and GetData fetches that payload alone.
 */
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Data;
using System;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.ExternalSellers;

namespace Belvinix.Core.Data.Access
{
    public abstract class ExternalSellerPoolAccessor : DataAccess<ExternalSellerPool, ExternalSellerPoolAccessor>
    {
        /// <summary>
        /// Static, so a single lock is shared by every accessor instance in the process. It does
        /// not reach other processes.
        /// </summary>
        private static readonly object InsertLock = new object();

        public override int Insert(DbManager db, ExternalSellerPool newObj)
        {
            lock (InsertLock)
            try
            {
                // The transaction covers the PostgreSQL table lock, the maximum read and the
                // insert, so the lock is held until commit or rollback.
                db.BeginTransaction();
                // Other processes wait here until this transaction ends, so none reads the same maximum.
                if (db.DataProvider.Name == "PostgreSQL")
                    db.SetCommand("LOCK TABLE ExternalSellerPool IN SHARE ROW EXCLUSIVE MODE").ExecuteNonQuery();
                // The next id is the current maximum plus 1, or 1 for an empty table. Inserts in
                // this process are serialized so each computes a distinct id.
                var id = (db.GetTable<ExternalSellerPool>().Max(@_ => (int?)@_.Id) ?? 0) + 1;
                newObj.Id = id;
                var res = base.Insert(db, newObj);
                db.CommitTransaction();
                return res;
            }
            catch
            {
                // On any failure the id is reset to 0, so the caller keeps no id that was never
                // stored, and the exception is rethrown.
                db.RollbackTransaction();
                newObj.Id = 0;
                throw;
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when seller is null. Both ends of the time range are
        /// inclusive.
        /// </summary>
        public List<ExternalSellerPool> SelectWithoutData(ExternalSeller seller,
            DateTime dt1, DateTime dt2)
        {
            if(seller == null)
                return null;

            List<ExternalSellerPool> pools = null;
            using (var db = new DbManager())
            {
                // The projection fills only ExternalSellerId, AcceptTime, Id and Comment, so Data
                // stays unset on the returned pools.
                pools = (from pool in db.GetTable<ExternalSellerPool>()
                         where pool.ExternalSellerId == seller.Id &&
                            (pool.AcceptTime >= dt1 &&
                            pool.AcceptTime <= dt2)
                            select new ExternalSellerPool
                            {
                                ExternalSellerId = pool.ExternalSellerId,
                                AcceptTime = pool.AcceptTime,
                                Id = pool.Id,
                                Comment = pool.Comment
                            }).ToList();
            }
            
            return pools;
        }

        /// <summary>
        /// Only the Data column is selected. An id with no row gives an empty string.
        /// </summary>
        public string GetData(int id)
        {
            using (var db = new DbManager())
            {
                var pool = from pln in db.GetTable<ExternalSellerPool>()
                           where pln.Id == id
                           select new ExternalSellerPool
                           {
                               Data = pln.Data
                           };
                // Any and First are separate query executions against the database.
                return pool.Any() ? pool.First().Data : string.Empty;
            }
        }
    }

   
}
