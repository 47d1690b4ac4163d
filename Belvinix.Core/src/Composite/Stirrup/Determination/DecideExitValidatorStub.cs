/*
 * Validator that performs no checks. It looks up the client's visit and time stocks for the zone
 * directly on the client, with no rights or amount tests, and returns null for both service-point
 * stocks.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PaidZones;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
	public class DecideExitValidatorStub : IDecideExitValidator
	{
		private readonly SuperAccount _client;

		public DecideExitValidatorStub(SuperAccount client)
		{
			_client = client;
		}

		public void AssertSpNotNull()
		{}

		public void DetermineVisitAndTimeStocks(PaidZone zone, out PaidZoneVisit foundSpVisit, out PaidZoneVisit foundClVisit, out PaidZoneTime foundSpZoneTime, out PaidZoneTime foundClZoneTime)
		{
			foundClVisit = _client.FindAccountStockWithPrimaryProperty<PaidZoneVisit>(zone);
			foundClZoneTime = _client.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);
			// DecideExitTranMakerStub.ExitTransactions has an empty body, so the null
			// service-point stocks are not used there.
			foundSpVisit = null;
			foundSpZoneTime = null;
		}

		public void CheckSpMoneyStock()
		{}
	}
}
