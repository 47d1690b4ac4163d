/*
 * Checks the preconditions for leaving a paid zone against the service point and client given at
 * construction. It asserts that the service point exists and has a money stock. It also finds the
 * zone's visit and time stocks on the service point, together with the client counterparts that
 * pass the rights checks.
 */
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Helpers;

using System;

using BLToolkit.Data;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
	public class DecideExitValidator : IDecideExitValidator
	{
		private readonly SuperAccount _client;
		private readonly ServicePoint _sp;

		public DecideExitValidator(SuperAccount client, ServicePoint sp)
		{
			_client = client;
			_sp = sp;
		}

		public void AssertSpNotNull()
		{
			Contract.Requires<ArgumentNullException>(_sp != null, "sp");
		}

		public void DetermineVisitAndTimeStocks(PaidZone zone, out PaidZoneVisit foundSpVisit, out PaidZoneVisit foundClVisit, out PaidZoneTime foundSpZoneTime, out PaidZoneTime foundClZoneTime)
		{
			foundSpVisit = _sp.FindAccountStockWithPrimaryProperty<PaidZoneVisit>(zone);
			// The client's visit stock must have a positive amount, meaning the client is inside
			// the zone; otherwise the check reports the not-in-zone message. Its found client
			// stock must also be non-null.
			var result = foundSpVisit.AssertSpRights(null, _sp, _client, CheckRightParam.OnlyClientMayUse, MessageHelper.NotInZone(),
				a => a.Amount > Decimal.Zero);
			foundClVisit = result.FoundClientStock;
			Contract.Requires<NullReferenceException>(foundClVisit != null, "foundClVisit");

			foundSpZoneTime = _sp.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);
			// The time stock is checked with IsSignatoryClient rights and no amount filter, so a
			// zero balance is accepted.
			var result2 = foundSpZoneTime.AssertSpRights(null, _sp, _client, CheckRightParam.IsSignatoryClient);
			foundClZoneTime = result2.FoundClientStock;
			Contract.Requires<NullReferenceException>(foundClZoneTime != null, "foundClZoneTime");
		}

		public void CheckSpMoneyStock()
		{
			// A service point without a money stock stops the exit with the error built by
			// DecidePaidZoneCommon.
			if (_sp.Money == null)
			{
				throw Helpers.DecidePaidZoneCommon.GetSpHasNoMoneyStockErr();
			}
		}
	}
}
