/*
 * Builds the transaction entries for leaving a paid zone on the TransactionStack given at
 * construction, which Ts exposes. StartMt opens the master transaction on that stack. The other
 * methods append money moves, zero-amount money entries, booking entries and the visit and time
 * transfers to the same stack. The client, service point, zone and operation time are fixed when
 * the object is built. The attendant-pass flag switches the money side: it suppresses the real
 * money move and queued database actions, and enables the zero-amount money entry instead.
 */
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access.Misc;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Helpers;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Transaction;

using System;
using System.Linq;

using BLToolkit.Data;

namespace Belvinix.Core.Composite.Stirrup.Determination
{
	class DecideExitTransactionMaker : IDecideExitTransactionMaker
	{
		private TransactionStack _ts;
		private readonly SuperAccount _client;
		private readonly ServicePoint _sp;
		private readonly DateTime _operationTime;
		private readonly PaidZone _zone;
		/// <summary>
		/// When true, RegisterMoneyMove and AdditionalDbAction do nothing and
		/// AttendantZeroMoneyTran records an entry. The anonymous booking entry also carries 0
		/// instead of 1.
		/// </summary>
		private readonly bool _isAttendantPass;

		public DecideExitTransactionMaker(TransactionStack ts, ServicePoint sp, SuperAccount client, DateTime operationTime, PaidZone zone, bool isAttendantPass)
		{
			_ts = ts;
			_sp = sp;
			_client = client;
			_operationTime = operationTime;
			_zone = zone;
			_isAttendantPass = isAttendantPass;
		}

		public void AdditionalBookingPayTransactions(ServicePoint sp, DateTime exitTime, BookingAccountStock bas,
			ServicePoint servicePoint, AnonimousBookingAccountStock anonimousBas, bool isOffline)
		{
			PriceStack ps;
			PriceContext pc;
			// Both booking entries share one zero-priced stack and context whose window runs from
			// the operation time to exitTime.
			ZeroPriceContextAndStack(_operationTime, exitTime, out pc, out ps);

			// Each lookup uses the parent of its own booking stock, so the seller and anonymous
			// counterparts resolve separately.
			AccountStock sellerStock = servicePoint.FindAccountStockWithSamePrimaryProperty(bas.GetParent());
			Contract.Requires<StockNotFoundException>(sellerStock != null, "reciprocalParentStock");
			AccountStock sellerAnonimousStock = servicePoint.FindAccountStockWithSamePrimaryProperty(anonimousBas.GetParent());
			Contract.Requires<StockNotFoundException>(sellerAnonimousStock != null, "reciprocalToAnonimousStock");

			decimal amount;
			amount = 0;
			// The named booking stock always moves 0 to its seller counterpart.
			TransactionController.AddToStack(_ts, sp, TransactionType.DoubleSided, bas, sellerStock, amount, _operationTime,
				isOffline, true, ps, pc);

			// The anonymous booking stock moves 1 for an ordinary pass and 0 for an attendant
			// pass.
			if (!_isAttendantPass)
			{
				amount = 1;
			}
			TransactionController.AddToStack(_ts, sp, TransactionType.DoubleSided, anonimousBas, sellerAnonimousStock,
				amount, _operationTime, isOffline, true, ps, pc);
		}

		public void AttendantZeroMoneyTran(ServicePoint sp, DateTime enterTime)
		{
			// For an ordinary pass this method adds nothing, so callers can invoke it
			// unconditionally.
			if (_isAttendantPass)
			{
				ZeroMoneyTran(sp, enterTime);
			}
		}

		public void ZeroMoneyTran(ServicePoint sp, DateTime enterTime)
		{
			PriceContext zeroPriceContext;
			PriceStack zeroPriceStack;
			// The zero price window runs from enterTime to the construction-time operation time.
			ZeroPriceContextAndStack(enterTime, _operationTime, out zeroPriceContext, out zeroPriceStack);
			// Moves 0 from the client's money stock to the money stock of the service point given
			// at construction. The sp parameter is only passed through as the point the entry is
			// recorded at.
			TransactionController.AddToStack(_ts, sp,
				TransactionType.DoubleSided,
				_client.Money, _sp.Money, 0, _operationTime, false, true, zeroPriceStack, zeroPriceContext);
		}

		public void RegisterMoneyMove(ServicePoint sp, bool isOffline, PriceStack upPayPriceStack, MoneyNotEnoughPolitics mp,
			PriceContext upPayPriceContext, bool expectClose)
		{
			if (!_isAttendantPass)
			{
				// clientMoney holds the service point's money stock and sellerMoney the client's.
				// They are passed to RegisterMoneyMove in that order.
				var clientMoney = _sp.Money;
				var sellerMoney = _client.Money;
				var overdraft = upPayPriceStack.Overdraft;
				// When expectClose is set, the price stack's overdraft is replaced by the sum of
				// Item2 over the client's pledge cards. For example, cards with 100 and 50 give an
				// overdraft of 150.
				if (expectClose)
				{
					overdraft = _client.GetPledgeCards().Sum(a => a.Item2);
				}
				ServicePointMoneyActivity.RegisterMoneyMove(_ts, clientMoney, sellerMoney, _sp, _client, upPayPriceStack.Amount,
					overdraft, CheckRightParam.OnlyClientMayUse, mp, true, _operationTime, isOffline, upPayPriceStack, upPayPriceContext);
			}
		}

		public void ExitTransactions(ServicePoint sp, PaidZoneVisit foundClVisit, PaidZoneVisit foundSpVisit, decimal visitAmount, PaidZoneTime foundSpZoneTime, PaidZoneTime foundClZoneTime)
		{
			// The cast truncates toward zero. An entry at 10:00 and an operation at 11:29:50 give
			// 89.83 minutes, which becomes 89.
			var minutes = (int)(_operationTime - foundClVisit.EnterTime).TotalMinutes;

			// The visit amount moves from the client's visit stock to the service point's. The
			// minutes then move the other way, from the service point's time stock to the
			// client's.
			TransactionController.AddToStack(_ts, sp,
				TransactionType.DoubleSided,
				foundClVisit, foundSpVisit, visitAmount, _operationTime, false);

			TransactionController.AddToStack(_ts, sp,
				TransactionType.DoubleSided,
				foundSpZoneTime, foundClZoneTime, minutes, _operationTime, false);
		}

		/// <summary>
		/// Builds a PriceStack via CreateInstance(true) and a price context for the client and zone
		/// over the given window. It then forces the context's FixedAmount to 0, so entries using
		/// them carry no price.
		/// </summary>
		private void ZeroPriceContextAndStack(DateTime enterTime, DateTime selectedExitTime,
			out PriceContext pc, out PriceStack ps)
		{
			ps = PriceStack.CreateInstance(true);
			pc = Tarifficators.InitPriceContextActivity.InitPriceContext(_client, enterTime, selectedExitTime, 0, _zone,
				null, TimeSpan.Zero, true, enterTime);
			pc.FixedAmount = 0;
		}

		/// <summary>
		/// ТС
		/// </summary>
		public TransactionStack Ts
		{
			get
			{
				return _ts;
			}
		}

		public void StartMt(ServicePoint sp, bool isOffline, Belvinix.Core.Data.Model.Misc.Geography geography, bool fromClient)
		{
			// With no service point, spConsumer is null and fills whichever role fromClient leaves
			// to it.
			var spConsumer = _sp != null ? _sp.SuperAccount : null;
			// With fromClient true, the client is the consumer and the service point's account is
			// the producer; otherwise the roles swap. The master transaction gets
			// default(DateTime) as its time.
			var consumer = fromClient
				? _client
				: spConsumer;
			var producer = fromClient
				? spConsumer
				: _client;
			TransactionController.StartMasterTransaction(_ts,
					sp,
					consumer,
					producer,
					geography,
					default(DateTime),
					isOffline);
		}

		public void AdditionalDbAction(Action<DbManager> additionalAction)
		{
			// Null actions are ignored. For an attendant pass, no action is queued on the stack at
			// all.
			if (!_isAttendantPass && additionalAction != null)
			{
				_ts.AdditionalDbActions.Add(additionalAction);
			}
		}
	}
}
