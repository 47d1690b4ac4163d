/*
 * Builds a deferred query for a client's open booking spans by joining each span to the account
 * stock it references and filtering on the owner's id.
 */
using System;
using Belvinix.Core.Data.Model.Bookings;
using BLToolkit.Data.Linq;
using System.Linq;

namespace Belvinix.Core.Data.Access.Helpers
{
  public static class IDataContextExtensions
  {
    public static IQueryable<BookingSpan> GetClientOpenSpans(this IDataContext dataContext, int clientId, DateTime? toTime = null)
    {
      // When toTime is null, only spans whose To is null count as open.
      var spanQuery = dataContext.GetTable<BookingSpan>().Where(_ => _.To == null || (toTime != null && _.To >= toTime));

      var accountsQuery = from bs in spanQuery
                          from a in dataContext.GetTable<Data.Model.Base.AccountStock>()
                          where bs.ClientAccountStock.Id == a.Id
                          where a.Owner.Id == clientId
                          select bs;
      return accountsQuery;
    }
  }
}
