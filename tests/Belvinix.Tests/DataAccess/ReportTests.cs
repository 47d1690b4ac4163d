using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Helpers;
using Xunit;

namespace Belvinix.Tests.DataAccess
{
    [Collection("DataAccess")]
    public class ReportTests
    {
        public ReportTests()
        {
            AccessDb.Init();
        }

        /// <summary>
        /// The mobile monitoring report of a day's paid parking, from the postings off the clients' parking stocks (their time
        /// is that of the master transaction): three by one client and one by another are two clients and four sales. (The
        /// model has no class of a parking stock, whose rows no other reader could take: they are deleted again.)
        /// </summary>
        [Fact]
        public void MobileMonitoringCountsTheDaysParkingPostings()
        {
            var parking = AccessDb.Category(StockName.CountGoodsCategory, "Парковка");
            var day = new DateTime(2030, 1, 1).AddDays(AccessDb.NewId());
            var stocks = new List<int>();
            try
            {
                foreach (var postings in new[] { 3, 1 })
                {
                    var client = AccessDb.Client("Клиент");
                    stocks.Add(AccessDb.Stock(StockName.PaidParking, client, parking));
                    for (var i = 0; i < postings; i++)
                    {
                        AccessDb.Execute("INSERT INTO MasterTransaction (SuperAccountFrom, SuperAccountTo, TransTime) VALUES (@p0, @p0, @p1)", client, day.AddHours(8 + i));
                        AccessDb.Execute("INSERT INTO TransactionDetail (MasterTransactionId, StockInfoIdFrom, SuperAccountIdFrom, SuperAccountIdTo, Amount) " +
                            "SELECT max(MasterTransactionId), @p0, @p1, @p1, 1 FROM MasterTransaction", stocks.Last(), client);
                    }
                }

                var clients = MobileMonitoringReportHelper.GetPaidZoneAndFacilitySellsX(day, day.AddDays(1), true).Single();
                var sales = MobileMonitoringReportHelper.GetPaidZoneAndFacilitySellsX(day, day.AddDays(1), false).Single();

                Assert.Equal(new object[] { "Парковка", day, 2 }, new object[] { clients.FacilityName, clients.TransDate, (int)clients.TotalPasses });
                Assert.Equal(4, (int)sales.TotalPasses);
            }
            finally
            {
                AccessDb.Execute("DELETE FROM AccountStock WHERE AccountStockId = ANY(@p0)", stocks.ToArray());
            }
        }
    }
}
