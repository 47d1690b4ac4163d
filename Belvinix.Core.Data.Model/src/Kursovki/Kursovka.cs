/*
 * Maps a stock row owned by a SuperAccount that carries a series, a number, a start and end date,
 * and a collection of detail rows linked back to it.
 */
using System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Kursovki
{
    /// <summary>
    /// The SuperAccountId column maps to Owner.Id and KursovkaId to Id. Id is an identity column,
    /// and Owner.Id is written on insert but left out of updates.
    /// </summary>
    [MapField("SuperAccountId", "Owner.Id")]
    [MapField("KursovkaId", "Id")]
    [Identity(FieldName = "Id")]
    [NonUpdatable(FieldName = "Owner.Id", OnInsert = false)]
    [Uploadable]
    public abstract class Kursovka : Stock, IHasDetails<Kursovka, KursovkaDetail>
    {
        protected Kursovka()
        {
            // The details collection is bound to this instance so that each detail can refer back
            // to it as owner.
            Details = new DetailsCollection<Kursovka, KursovkaDetail>(this);
            // Uses the smallest value SQL Server datetime accepts, so dates that were never set
            // can still be stored.
            Start = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            End = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public abstract SuperAccount Owner { get; set; }
        public DetailsCollection<Kursovka, KursovkaDetail> Details { get; private set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Series { get; set; }
        public int Number { get; set; }
    }
}
