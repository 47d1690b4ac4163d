/*
 * Result type of ClientPay, carrying the service-point and client bonus stocks.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Data.Model.MoneyStocks;
    using Belvinix.Core.Data.Model.Seller;
    public class ClientPayResult : AssertSpRightsResult<Bonus>
    {
    }
}
