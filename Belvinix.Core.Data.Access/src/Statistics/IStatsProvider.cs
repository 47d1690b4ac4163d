/*
 * WCF statistics contract whose operations are HTTP GETs returning JSON: zone views, a pass
 * balance over a time range, and booking descriptions for an organization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ServiceModel;
using Belvinix.Common;
using System.ServiceModel.Web;

namespace Belvinix.Core.Data.Access.Statistics
{
    [ServiceContract]
    public interface IStatsProvider
    {
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        List<ZoneView> GetZoneViews();

        /// <summary>
        /// With WebGet and no UriTemplate, fromTime and toTime are read from query-string values of
        /// the same names.
        /// </summary>
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        PassBalance GetPassBalance(DateTime fromTime, DateTime toTime);

        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        [OperationContract]
        List<BookingDescription> GetBookingDescriptions(int organizationId, StockName[] names);
    }
}
