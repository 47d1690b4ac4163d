/*
 * Tracks clients entering and leaving paid zones by moving a visit unit between the service
 * point's visit stock for the zone and the client's visit stock. EnterZone and ExitZone both
 * resolve this pair through FindAndAssertVisitStocks, check the move amount and stack a
 * double-sided transaction, in opposite directions. PlanExitZone only stamps an expected exit
 * time, and its result can be passed into ExitZone to skip the lookup. A positive attendant amount
 * marks a pass made while the client visit already holds units; on entry such a pass keeps the
 * existing enter time. Capacity is checked on entry only, and clients flagged IsStuff skip it.
 */
using System;
using System.Linq;
using BLToolkit.Aspects;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Helpers;
using Belvinix.Core.Transaction;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Common.Misc;

// ReSharper disable RedundantNameQualifier

namespace Belvinix.Core.Goods
{
	public class PaidZoneVisitActivity
    {
        public Belvinix.Common.Misc.TerminateException ErrorClientAlredyEnter = new Belvinix.Common.Misc.TerminateException(false);
        public Belvinix.Common.Misc.TerminateException ErrorThereIsNoEnter = new Belvinix.Common.Misc.TerminateException(false);

        /// <summary>
        /// Returns true and sets ex when the zone has a positive ClientCapacity and the count of
        /// visits is at least that capacity. A capacity of 0, a negative capacity, or a client with
        /// IsStuff set never counts as full. For example, a capacity of 10 with 10 counted visits
        /// is full; with 9 it is not.
        /// </summary>
        internal static bool IsZoneFullExcludeStuff(PaidZone paidZone, [NotNull] SuperAccount client, out ZoneFullException ex)
        {
            var zoneCapacity = paidZone.ClientCapacity;

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            // ReSharper disable once PossibleNullReferenceException
            if (zoneCapacity == 0 || client.IsStuff)
            {
                ex = null;
                return false;
            }

            int visitsCountWithoutStuff = StockDataAccess<PaidZone, PaidZoneAccessor>.CreateInstance().CountVisitsWithoutStuff(paidZone, client.Id);

            bool isFull = zoneCapacity > 0 && !(zoneCapacity > visitsCountWithoutStuff);

            ex = isFull
                            ? new ZoneFullException(string.Format("Зона {0} заполнена. Вход невозможен.", paidZone.Name))
                            : null;

            return isFull;
        }
        /// <summary>
        /// Marks when the client will leave without moving the visit. When changes are allowed, it
        /// sets ExpectedExitTime and stacks a zero-amount update of the client visit with no
        /// counterpart. The returned visits can be handed to ExitZone.
        /// </summary>
        public static PaidZoneVisitResult PlanExitZone(ServicePoint sp, PaidZone zone, SuperAccount client, bool isAllowChanges, DateTime operationTime, bool isOffline, TransactionStack ts, decimal attendantAmount = 0)
        {
            PaidZoneVisit foundSpVisit;
            PaidZoneVisit foundClVisit;

            FindAndAssertVisitStocks(sp, zone, client, operationTime, out foundSpVisit, out foundClVisit);

            bool isAttendantPass = IsAttendantPassOnExit(attendantAmount, foundClVisit);

            PaidZoneVisit clientVisitStock = foundClVisit;

            if (clientVisitStock == null)
            {
                throw new InvalidOperationException("clientVisit is null");
            }
            if (isAllowChanges)
            {
                clientVisitStock.ExpectedExitTime = operationTime;

                TransactionController.AddToStack(ts,
                                                                    sp,
                                                                    TransactionType.TransactionUpdate,
                                                                    clientVisitStock,
                                                                    null,
                                                                    amount: 0,
                                                                    operationTime: operationTime,
                                                                    isAllowChanges: false,
                                                                    isOffline: isOffline);
            }

            return new PaidZoneVisitResult {ClientVisit = clientVisitStock, SpVisit = foundSpVisit, IsAttendantPass = isAttendantPass, NewOperationTime = operationTime};
        }
        /// <summary>
        /// When foundClVisit is supplied, the lookup is skipped and foundSpVisit is used as passed,
        /// so both visits should be handed over together, for example from a PlanExitZone result.
        /// </summary>
        public static PaidZoneVisitResult ExitZone(
            ServicePoint sp, 
            PaidZone zone, 
            SuperAccount client, 
            bool isAllowChanges, 
            DateTime operationTime, 
            bool isOffline, 
            TransactionStack ts, 
            decimal attendantAmount,
            PaidZoneVisit foundSpVisit = null,
            PaidZoneVisit foundClVisit = null)
        {
            if (foundClVisit == null)
            {
                FindAndAssertVisitStocks(sp, zone, client, operationTime, out foundSpVisit, out foundClVisit);
            }

            bool isAttendantPass = IsAttendantPassOnExit(attendantAmount, foundClVisit);


            try
            {
                // Checks that one unit can be taken from the client visit. A failure here, or in
                // stacking the transaction, is reported as the client not being in the zone.
                MoveAmountChecker.CheckFrom(foundClVisit, 0, 1);

                if (isAllowChanges)
                {
                    // Exit moves the unit from the client visit back to the service point visit,
                    // the reverse of EnterZone.
                    TransactionController.AddToStack(ts,
                                                                        sp,
                                                                        TransactionType.DoubleSided,
                                                                        foundClVisit,
                                                                        foundSpVisit,
                                                                        amount: 1,
                                                                        operationTime: operationTime,
                                                                        isAllowChanges: isAllowChanges,
                                                                        isOffline: isOffline);
                }
            }
            catch(Exception ex)
            {
                throw new TerminateException(MessageHelper.NotInZone(), MessageHelper.NotInZone(), false, ex);
            }

            return new PaidZoneVisitResult {ClientVisit = foundClVisit, SpVisit = foundSpVisit, IsAttendantPass = isAttendantPass, NewOperationTime = operationTime};
        }
        public static bool IsAttendantPassOnExit(decimal attendantAmount, PaidZoneVisit foundClVisit)
        {
            // On exit the client visit must hold more than one unit, whereas
            // IsAttendantPassOnEnter accepts one. foundClVisit must be non-null here.
            return attendantAmount > 0 && foundClVisit.Amount > 1;
        }
        public static PaidZoneVisitResult EnterZone(ServicePoint sp, PaidZone zone, SuperAccount client, bool isAllowChanges, DateTime operationTime, bool isOffline, TransactionStack ts, decimal attendantAmount)
        {
            PaidZoneVisit foundSpVisit;
            PaidZoneVisit foundClVisit;

            FindAndAssertVisitStocks(sp, zone, client, operationTime, out foundSpVisit, out foundClVisit);

            // Evaluated before the move, from the amount the client visit holds before this entry.
            var isAttendantPass = IsAttendantPassOnEnter(attendantAmount, foundClVisit);

            ZoneFullException ex;

            // Capacity is checked before the amount check and before any stacking, so a full zone
            // fails with ZoneFullException rather than TerminateException.
            if (IsZoneFullExcludeStuff(zone, client, out ex))
            {
                throw ex;
            }

            var enterTimeInZone = operationTime;

            // The check includes the attendant amount, while the stacked transaction moves exactly
            // 1. For example, an attendantAmount of 2 checks 3 but moves 1.
            decimal amountMoved = 1 + attendantAmount;
            string message = MessageHelper.AlreadyInZone();

            try
            {
                MoveAmountChecker.CheckTo(foundClVisit, amountMoved, 1);

                if (isAllowChanges)
                {
                    TransactionController.AddToStack(ts,
                                                                        sp,
                                                                        TransactionType.DoubleSided,
                                                                        foundSpVisit,
                                                                        foundClVisit,
                                                                        1,
                                                                        operationTime: operationTime,
                                                                        isAllowChanges: isAllowChanges,
                                                                        isOffline: isOffline);
                }
            }
            catch (ValidationException exc)
            {
                // A validation failure is reported with the already-in-zone message; any other
                // failure is rethrown with its own message.
                throw new TerminateException(message, message, false, exc);
            }
            catch(Exception exc)
            {
                throw new TerminateException(exc.Message, exc.Message, false, exc);
            }

            // An attendant pass keeps the visit's existing EnterTime and returns it as
            // NewOperationTime. Otherwise the enter time is set to operationTime, but only when
            // changes are allowed, and only after the transaction has been stacked.
            if (isAttendantPass)
            {
                enterTimeInZone = foundClVisit.EnterTime;
            }
            else
            {
                if (isAllowChanges) foundClVisit.EnterTime = enterTimeInZone;
            }

            return new PaidZoneVisitResult { ClientVisit = foundClVisit, SpVisit = foundSpVisit, IsAttendantPass = isAttendantPass, NewOperationTime = enterTimeInZone };
        }
        public static bool IsAttendantPassOnEnter(decimal attendantAmount, PaidZoneVisit foundClVisit)
        {
            bool isAttendantPass = attendantAmount > 0 && foundClVisit.Amount >= 1;
            return isAttendantPass;
        }
        /// <summary>
        /// Resolves the service point visit stock keyed by the zone and the matching client stock;
        /// a missing point stock throws RightNotExistException. A client visit with a default
        /// EnterTime gets operationTime. If the resolved client visit holds 0, the first client
        /// stock of the zone's category with a positive amount replaces it, when one exists.
        /// </summary>
        private static void FindAndAssertVisitStocks(ServicePoint sp, PaidZone zone, SuperAccount client, DateTime operationTime, out PaidZoneVisit foundSpVisit, out PaidZoneVisit foundClVisit)
        {
            foundSpVisit = sp.FindAccountStockWithPrimaryProperty<PaidZoneVisit>(zone);
            if (foundSpVisit == null)
            {
                throw new RightNotExistException("У точки обслуживания нет права работать с зоной");
            }
            var assertSpRightsResult = foundSpVisit.AssertSpRights(null, sp, client);

            foundClVisit = assertSpRightsResult.FoundClientStock;

            if (foundClVisit != null)
            {
                if(foundClVisit.EnterTime == new DateTime()) 
                    foundClVisit.EnterTime = operationTime;
            }
            
            if(0 == foundClVisit.Amount)
            {
                var clVisitStock = Category.GetStocksByCategory<PaidZoneVisit>(zone, client.AccountStocks).FirstOrDefault(a => a.Amount > 0);
                if (clVisitStock != null)
                {
                    foundClVisit = clVisitStock;
                }
            }
        }

        /// <summary>
        /// Resolves the zone time stocks the same way as the visit stocks, but without the
        /// enter-time default or the fallback to another stock with a positive amount. The client
        /// stock is returned exactly as AssertSpRights gives it.
        /// </summary>
        internal static void AssertZoneTimeStocks(ServicePoint sp, PaidZone zone, SuperAccount client, out PaidZoneTime foundSpZoneTime,out PaidZoneTime clientZoneTime)
        {
            foundSpZoneTime = sp.FindAccountStockWithPrimaryProperty<PaidZoneTime>(zone);
            if (foundSpZoneTime == null)
            {
                throw new RightNotExistException("У точки обслуживание нет права работать с зоной","Нет права у Т.О.");
            }
            clientZoneTime = foundSpZoneTime.AssertSpRights(null, sp, client).FoundClientStock;
        }
    }
}
