/*
 * Declares the exit-decision checks: a service point assertion, finding visit and time stocks in a
 * zone, and a money stock check.
 */
namespace Belvinix.Core.Composite.Stirrup.Determination
{
    using Belvinix.Core.Data.Model.PaidZones;

    public interface IDecideExitValidator
    {
        void AssertSpNotNull();

        void DetermineVisitAndTimeStocks(PaidZone zone, out PaidZoneVisit foundSpVisit,
            out PaidZoneVisit foundClVisit, out PaidZoneTime foundSpZoneTime, out PaidZoneTime foundClZoneTime);

        void CheckSpMoneyStock();
    }
}
