/*
 * Records a move of an amount from one count ticket to another at a service point.
 * RegisterTicketMove resolves the destination through a rights check, then runs a trial activation
 * and checks the source's period and maximum time. It captures display info and rejects the trial
 * activation, then queues one double-sided transaction. For an uncommitted destination it defers
 * an insert of the service-point link, and the display info is returned.
 */
using System;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Composite.Stirrup;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Transaction;
using Belvinix.Core.Transaction.Terminators;
using BLToolkit.DataAccess;

namespace Belvinix.Core.MeansOfPay
{
	public class TicketActivity
	{
		public static IndicationInfo RegisterTicketMove( 
			TransactionStack transactionStack, CountTicket ticketFrom, CountTicket ticketTo,
			ServicePoint servicePoint, decimal amount, DateTime operationTime, 
			bool isFromPass, bool isDecide, bool isOffline)
		{
			var localDestTicket = CheckRightActivity.CheckRight<CountTicket>(ticketFrom, ticketTo, servicePoint);
			var isTryActivate = TryActivateActivity.TryActivate(ticketFrom, operationTime, isFromPass, isDecide);
			// operationTime serves as both bounds of the period check here.
			ActPeriodTerminator.AssertPeriod(ticketFrom, operationTime, operationTime);
            // These checks run before the transaction is added, so a throw from them leaves the
            // stack unchanged.
            MaxTimeTerminator.Check(ticketFrom, amount);

        	var indi = WriteToDisplayActivity.WriteToDisplay(operationTime, ticketFrom, null, 0, 0);

			if (isTryActivate)
			    ticketFrom.RejectActivationChanges();

			// Unlike the abonement move, no amounts are changed here and no pricing is passed.
			TransactionController.AddToStack(
				transactionStack, servicePoint, TransactionType.DoubleSided, 
				ticketFrom, localDestTicket, amount, operationTime, isOffline, true);
			if (localDestTicket.IsNotCommitted)
			{
				// Deferred into the stack's additional database actions instead of running now.
				transactionStack.AdditionalDbActions.Add(db => DataAccessor.CreateInstance<ServicePointDetailAccessor>().Insert(db, servicePoint.Id, localDestTicket.Id, ServicePoint.Convert(servicePoint.SpType)));
			}

			return indi;
		}
	}
}
