/*
 * Records a move of an amount from one abonement to another at a service point.
 * RegisterAbonementMoving first resolves the destination through a rights check. It then runs a
 * trial activation and a period check on the source and captures display info, and rejects the
 * trial activation before any balance changes. It queues one double-sided transaction, and for a
 * destination not yet committed it defers an insert of the service-point link.
 */
using System;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Composite.Stirrup;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;
using BLToolkit.DataAccess;

namespace Belvinix.Core.MeansOfPay
{
	public class AbonementActivity
	{
		public class AbonementMoveResult
		{
			public Abonement FoundDestination;

			[CanBeNull]
			public IndicationInfo Indication;
		}

		public static AbonementMoveResult RegisterAbonementMoving(
			DateTime now, TransactionStack stack, Abonement @from, Abonement to,
			ServicePoint servicePoint, decimal amount, bool isFromPass, bool isDecide,
			DateTime operationTime, DateTime secondOpTime, bool isOffline, bool changeOmNow,
			PriceStack priceStack, PriceContext priceContext)
		{
			// The passed-in destination is replaced by the one the rights check returns, and that
			// object is what the rest of the method and the result use.
			var foundTo = CheckRightActivity.CheckRight<Abonement>(@from, to, servicePoint);
			to = foundTo;

			var isTryActivate = TryActivateActivity.TryActivate(@from, now, isFromPass, isDecide);
			ActPeriodTerminator.AssertPeriod(from, operationTime, secondOpTime);

			IndicationInfo indi = null;
			// Display info is read while any trial activation from TryActivate is still applied,
			// because it is rejected only on the next lines.
			indi = WriteToDisplayActivity.WriteToDisplay(now, @from, null, 0, 0);
			if (isTryActivate)
			    @from.RejectActivationChanges();

            // In-memory amounts change only when changeOmNow is true, and AddToStack receives the
            // inverse of that flag.
            if (changeOmNow)
            {
				@from.Amount -= amount;
                to.Amount += amount;
            }

			TransactionController.AddToStack(
				stack, servicePoint, TransactionType.DoubleSided, 
				from, to, amount, operationTime, isOffline, !changeOmNow,
                priceStack, priceContext);

			if (to.IsNotCommitted)
			{
				// Deferred into the stack's additional database actions instead of running now.
				stack.AdditionalDbActions.Add(db => DataAccessor.CreateInstance<ServicePointDetailAccessor>().Insert(db, servicePoint.Id, to.Id, ServicePoint.Convert(servicePoint.SpType)));
			}

			return new AbonementMoveResult
				{
					FoundDestination = foundTo,
					Indication = indi
				};
		}
	}
}
