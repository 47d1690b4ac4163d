/*
 * Builds a daily report of paid-parking sales per facility category from transaction details,
 * account stocks and categories, using BLToolkit LINQ queries. One method composes two queries
 * over the same joined and filtered rows: one counts distinct receiving accounts per day and
 * category, the other counts every matching transaction detail. A flag picks one of them, and the
 * chosen query is joined to categories to add names before it runs and returns CountDto rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Transactions;

namespace Belvinix.Core.Data.Access.Helpers
{
    public static class MobileMonitoringReportHelper
    {
        public static List<CountDto> GetPaidZoneAndFacilitySellsX(DateTime from, DateTime to, bool clients)
        {
            using (var db = new DbManager())
            {
                // The queries run inside a read-uncommitted transaction, so counts may include
                // rows written by transactions that are not yet committed.
                db.BeginTransaction(IsolationLevel.ReadUncommitted);

                var transactions = db.GetTable<TransactionDetail>();
                var stocks = db.GetTable<AccountStock>();

                // Both filters keep rows whose master transaction time lies in the half-open range
                // from inclusive to to exclusive, and whose stock is one of the two paid-parking
                // types owned by a client-type account. The first grouping leaves one row per day,
                // category and SuperAccountIdTo, so the second count gives distinct accounts.
                // Three sales to account A and one to account B on the same day and category give
                // TotalPasses 2.
                var s = transactions.Join(
                    stocks,
                    td => td.StockInfoFrom.Id,
                    stock => stock.Id,
                    (td, stock) => new { td, stock }).Where(
                         h => h.td.MasterTransaction.TransTime >= @from && h.td.MasterTransaction.TransTime < @to
                             && (h.stock.StockType == StockName.PaidParking || h.stock.StockType == StockName.NonCashPaidParking)
                             && h.stock.Owner.Type == Belvinix.Common.SuperAccountType.Client)
                    .Select(h => new { h.td, h.stock })
                    .GroupBy(t => new
                    {
                        TransDate = t.td.MasterTransaction.TransTime.Date,
                        FacilityTypeId = t.stock.StockCategory.Id,
                        ClientId = t.td.SuperAccountIdTo
                    }).Select(grouped => new
                    {
                        TransDate = grouped.Key.TransDate,
                        FacilityTypeId = grouped.Key.FacilityTypeId,
                        ClientId = grouped.Key.ClientId
                    }).GroupBy(td => new
                    {
                        TransDate = td.TransDate,
                        FacilityTypeId = td.FacilityTypeId
                    }).Select(grouped => new
                    {
                        TransDate = grouped.Key.TransDate,
                        FacilityTypeId = grouped.Key.FacilityTypeId,
                        TotalPasses = grouped.Select(td1 => td1).Count()
                    });

                // Same join and filter, but grouped only by day and category, so each transaction
                // detail counts. The example above gives TotalPasses 4.
                var res = transactions
                    .Join(
                        stocks,
                        td => td.StockInfoFrom.Id,
                        stock => stock.Id,
                        (td, stock) => new { td, stock })
                    .Where(
                         h => h.td.MasterTransaction.TransTime >= @from && h.td.MasterTransaction.TransTime < @to
                             && (h.stock.StockType == StockName.PaidParking || h.stock.StockType == StockName.NonCashPaidParking)
                             && h.stock.Owner.Type == Belvinix.Common.SuperAccountType.Client)
                    .Select(h => new { h.td, h.stock }).GroupBy(t => new
                    {
                        TransDate = t.td.MasterTransaction.TransTime.Date,
                        FacilityTypeId = t.stock.StockCategory.Id
                    }).Select(grouped => new
                    {
                        TransDate = grouped.Key.TransDate,
                        FacilityTypeId = grouped.Key.FacilityTypeId,
                        TotalPasses = grouped.Select(td1 => td1).Count()
                    });

                var qu = s;

                // Neither query has executed yet, so only the one chosen here reaches the
                // database, at ToList.
                if (!clients)
                {
                    qu = res;
                }

                var pp = qu;

                var cats = db.GetTable<Category>();

                // The inner join drops any group whose category id has no matching Category row.
                // ToList runs while the DbManager is still open.
                return
                    pp.Join(cats, e => e.FacilityTypeId, c => c.Id,
                            (e, c) =>
                            new CountDto
                            {
                                FacilityTypeId = e.FacilityTypeId,
                                TransDate = e.TransDate,
                                TotalPasses = e.TotalPasses,
                                FacilityName = c.Name
                            }).ToList();
            }
        }
    }

    /// <summary>
    /// TotalPasses is a double even though it is filled from an integer count.
    /// </summary>
    public class CountDto
    {
        public string FacilityName;
        public int FacilityTypeId;
        public double TotalPasses;
        public DateTime TransDate;
    }
}
