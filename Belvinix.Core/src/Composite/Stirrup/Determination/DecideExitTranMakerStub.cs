/*
 * Implements IDecideExitTransactionMaker with every method body empty. A caller that drives the
 * exit steps through this object therefore adds nothing to any TransactionStack: no master
 * transaction, no money, visit, time or booking entries, and no queued database actions.
 */
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Tariffs;

using System;

using BLToolkit.Data;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
	public class DecideExitTranMakerStub : IDecideExitTransactionMaker
	{
		public void StartMt(Data.Model.ServicePoints.Base.ServicePoint sp, bool isOffline, Geography geography, bool fromClient)
		{}

		public void AdditionalDbAction(Action<DbManager> additionalAction)
		{}

		/// <summary>
		/// Nothing in this class assigns Ts, so it always reads null.
		/// </summary>
		public TransactionStack Ts { get; private set; }

		public void AttendantZeroMoneyTran(Belvinix.Core.Data.Model.ServicePoints.Base.ServicePoint sp, DateTime enterTime)
		{}

		public void ZeroMoneyTran(Belvinix.Core.Data.Model.ServicePoints.Base.ServicePoint sp, DateTime enterTime)
		{}

		public void AdditionalBookingPayTransactions(Data.Model.ServicePoints.Base.ServicePoint sp, DateTime exitTime,
			BookingAccountStock bas, Data.Model.ServicePoints.Base.ServicePoint servicePoint, AnonimousBookingAccountStock aBas, bool isOffline)
		{}

		public void RegisterMoneyMove(Data.Model.ServicePoints.Base.ServicePoint sp, bool isOffline, PriceStack upPayPriceStack, MoneyNotEnoughPolitics mp,
			PriceContext upPayPriceContext, bool expectClose)
		{}

		public void ExitTransactions(Data.Model.ServicePoints.Base.ServicePoint sp, PaidZoneVisit foundClVisit,
			PaidZoneVisit foundSpVisit, decimal amount, PaidZoneTime foundSpZoneTime, PaidZoneTime foundClZoneTime)
		{}
	}
}
