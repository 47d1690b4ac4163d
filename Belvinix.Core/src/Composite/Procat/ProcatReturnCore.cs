/*
 * Handles the return of a rented inventory item from a client to a rental service point. The
 * public DoReturn checks the service point, order detail, client and category rights, then opens a
 * master transaction. For a paid return it works out the time covered by abonements and prices the
 * rest with a tariff and discount. It then splits the charge into money and bonus amounts and
 * sends the money pledge back to the client. In both paid and free returns it moves the item back,
 * records minutes on the category stock and posts the client payment. DeltaContext money and bonus
 * deltas go in and are written back from ProcatReturnCoreResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.CheckRights;
using Belvinix.Core.Goods;
using Belvinix.Core.MeansOfPay;
using Belvinix.Core.MeansOfPay.ServicePointActivities;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;

namespace Belvinix.Core.Composite.Procat
{
    /// <summary>
    /// Static entry point for a rental return; all state lives in the arguments and the
    /// TransactionStack.
    /// </summary>
    public class ProcatReturnCore
    {
        /// <summary>
        /// For a free return, yields the minutes elapsed since give-out; for example, 10:00 to
        /// 11:30 gives 90. A paid return starts at 0, and its minutes are added later from
        /// abonements and pricing. A give-out time later than the operation time gives a negative
        /// value.
        /// </summary>
        private static decimal InitMinutesPayed(DateTime operationTime, DateTime fromDateTime, bool isFree)
        {
            if (!isFree) return 0;
            return (decimal) (operationTime - fromDateTime).TotalMinutes;
        }

        /// <summary>
        /// Finds the order detail's inventory among the client's account stocks and returns it as
        /// InventoryBase. The explicit cast throws InvalidCastException if the stock is of another
        /// type. The item must have a category and an owner that is committed.
        /// </summary>
        private static InventoryBase ValidateOrderDetail(OrderDetail orderDetail, SuperAccount client)
        {
            if (orderDetail == null) throw new ValidationNullPropException("orderDetail");
            if (orderDetail.InventoryId == 0) throw new ValidationException("Не задан инвентарь для детали заказа");

            var accountStockWithPrimaryProperty = (InventoryBase)client.FindAccountStock(orderDetail.InventoryId);
            if (accountStockWithPrimaryProperty.StockCategory == null)
                throw new ValidationNullPropException("OrderDetail`s inventory category prop");

            if (accountStockWithPrimaryProperty.Owner == null) throw new ValidationException("Инвентарь не принадлежит ни одной организации");
            if (accountStockWithPrimaryProperty.Owner.IsNotCommitted) throw new ValidationException("Owner of inventory has wrong ID");

            return accountStockWithPrimaryProperty;
        }

        /// <summary>
        /// Requires a committed service point whose super account is also committed, and returns
        /// its Money stock. That stock may be null; Validate turns a null into the error that money
        /// operations are not allowed.
        /// </summary>
        private static Money ValidateSp(ServicePoint sp)
        {
            if (sp == null) throw new ValidationNullPropException("ProcatSP");
            if(sp.IsNotCommitted) throw new ValidationException("ProcatSP has wrong Id");

            if (sp.SuperAccount.IsNotCommitted) throw new ValidationException("ProcatSP SA has wrong Id");

            var moneyProcat = sp.Money;
            return moneyProcat;
        }

        /// <summary>
        /// Runs after the lookups in the inner DoReturn, so a missing category stock is reported
        /// here rather than earlier.
        /// </summary>
        private static void Validate(
            TransactionStack ts,
            ServicePoint sp,
            SuperAccount client,
            Money moneyProcat,
            ProcatCategoryStock procatCategoryStock,
            OrderDetail orderDetail,
            Category inventoryCategory,
            DateTime operationTime)
        {
            // The default DateTime is treated as an operation time that was never set.
            if (operationTime == default(DateTime)) throw new ValidationNullPropException("OperationTime");
            if (orderDetail == null) throw new ValidationNullPropException("OrderDetail");
            if (ts == null) throw new ValidationNullPropException("TransactionStack");
            if (client == null) throw new ValidationNullPropException("ClientSA");
            if(!client.IsOperatable) throw new ValidationException("ClientSA.Type"); 

            if (moneyProcat == null) throw new ValidationException("Не разрешены денежные операции на данной точке проката");

            if (procatCategoryStock == null)
                throw new ValidationException("Прокат не имеет права принимать инвентарь данной категории " + inventoryCategory.Name);


            // This is separate from the lookup by primary property. Any ProcatCategoryStock on the
            // service point whose category Id equals the inventory's category counts as the right
            // to accept it.
            var rights = sp.FindAll<ProcatCategoryStock>();
            bool contains = rights.Any(curRight => curRight.ProcatCategory.Id == inventoryCategory.Id);
            if (!contains)
                throw new ValidationException(string.Format("Оператор '{0}' не имеет права принимать инвентарь типа '{1}'",
                                                            sp.Name, inventoryCategory.Name));
        }

        /// <summary>
        /// Unpacks the DeltaContext (0 and 0 when dc is null), runs the return, and copies the
        /// result's deltas back into dc. A free return builds its result from null, so dc's deltas
        /// become 0.
        /// </summary>
        public static ProcatReturnCoreResult DoReturn(TransactionStack ts, 
            ServicePoint procatService, 
            SuperAccount client,
            bool isFree,
            DateTime operationTime,
            OrderDetail orderDetail,
            SuperAccount externaDiscountOwner,
            Geography geography,DeltaContext dc)
        {
            // This guard is needed because ValidateOrderDetail dereferences client before
            // Validate's own null check runs.
            if (client == null) throw new ArgumentNullException("client");
            decimal moneyDelta = dc==null ? 0 : dc.MoneyDelta;
            decimal bonusDelta = dc == null ? 0 : dc.BonusDelta;
            ProcatReturnCoreResult procatReturnCoreResult = DoReturn(ts, procatService, client, isFree, 
                operationTime, orderDetail, externaDiscountOwner, geography,moneyDelta,bonusDelta);
            if (dc!=null)
            {
                dc.MoneyDelta = procatReturnCoreResult.MoneyDelta;
                dc.BonusDelta = procatReturnCoreResult.BonusDelta;
            }
            return procatReturnCoreResult;
        }
        /// <summary>
        /// All validation runs before BeginMasterTran, so invalid input fails before any
        /// transaction is started.
        /// </summary>
        private static ProcatReturnCoreResult DoReturn(TransactionStack ts, 
            ServicePoint procatService, 
            SuperAccount client,
            bool isFree,
            DateTime operationTime,
            OrderDetail orderDetail,
            SuperAccount externaDiscountOwner,
            Geography geography,decimal moneyDelta,decimal bonusDelta)
        {
            Money moneyProcat = ValidateSp(procatService);
            var inventory = ValidateOrderDetail(orderDetail, client);

            DateTime invGiveoutTime = orderDetail.GiveOutTime;

            ProcatCategory inventoryCategory = inventory.ProcatCategory;

            // May be null when the service point has no stock for this category; Validate rejects
            // that case.
            ProcatCategoryStock procatCategoryStock =
                procatService.FindAccountStockWithPrimaryProperty<ProcatCategoryStock>(
                    inventoryCategory);

            SuperAccount procatSA = procatService.SuperAccount;
            Money moneyClient = client.Money;

            Validate(ts, procatService, client, moneyProcat, procatCategoryStock, orderDetail, inventoryCategory,
                     operationTime);

            // Running total passed to ProcatCategoryStockActivity. It grows with abonement minutes
            // and the priced stack's Count.
            decimal minutesPayed = InitMinutesPayed(operationTime, invGiveoutTime, isFree);

            DateTime controlTime = operationTime;

            // The master transaction goes from the service point's super account to the client,
            // and every later activity posts into ts.
            BeginMasterTran(ts, procatService, procatSA, client, controlTime, geography);




            TimeSpan paidByAbonement = new TimeSpan();
            Dictionary<Abonement, decimal> substracts = null;
            // With no external discount owner, the client's own discount is looked up.
            SuperAccount discountOwnerSafe = externaDiscountOwner ?? client;

            PriceStack discountPriceStack = null;
            PriceContext discountPriceContext = null;
            decimal discount = default(decimal);

            // Gives the payment step a price context with FixedAmount 0 and a zero stack. The
            // shift is the abonement-paid time when abonements cover everything, or zero for a
            // free return.
            Action<TimeSpan> setPriceContextsWithZeroAmount = delegate(TimeSpan shift)
                                                                  {
                                                                      discountPriceContext =
                                                                          InitPriceContextActivity.InitPriceContext(
                                                                              client, invGiveoutTime,
                                                                              operationTime, 0, inventoryCategory, null,
                                                                              shift, true, operationTime);
                                                                      discountPriceContext.FixedAmount = 0;

                                                                      discountPriceStack =
                                                                          PriceStack.CreateInstance(true, 0);
                                                                  };
            ProcatReturnCoreResult procatResult;
            if (!isFree)
            {
                TimingScheduleTime? timingScheduleTime;

                // Also supplies timingScheduleTime, which the tariff calculation and the discount
                // context reuse.
                AbonementController.CalcActivatedAbonementsResult activatedAbonementsResult =
                    AbonementController.CalcActivatedAbonements(client, inventoryCategory, invGiveoutTime, operationTime,
                                                                operationTime, out timingScheduleTime);

                paidByAbonement = activatedAbonementsResult.PaidTime;
                substracts = activatedAbonementsResult.Substracts;
                // The category that CalcDiscount prices any time not covered by abonements
                // against.
                Category goodForMoneyAfterpayment = activatedAbonementsResult.GoodForMoneyAfterpayment;
                minutesPayed += activatedAbonementsResult.Minutes;

                // True when abonements leave part of the rental time unpaid; only that case is
                // priced.
                bool isNotPaidByAbonement = IsNotAllPaidByAbonement(operationTime, invGiveoutTime,
                                                                             paidByAbonement);

                decimal totalCost = default(decimal);
                PriceStack ps = null;
                if (isNotPaidByAbonement)
                {
                    PriceStack priceStack;
                    PriceContext priceContext;

                    // Prices the remainder, starting paidByAbonement after give-out. It outputs
                    // the stack, context, discount amount and undiscounted tariff cost.
                    CalcDiscount(procatService,client,discountOwnerSafe,inventoryCategory,
                        goodForMoneyAfterpayment,operationTime,invGiveoutTime,
                        paidByAbonement,timingScheduleTime,out priceStack,out priceContext,out discount,out totalCost);

                    ps = priceStack;
                    discountPriceContext = priceContext;
                    discountPriceStack = priceStack;
                    minutesPayed += priceStack.Count;
                }else
                {
                    setPriceContextsWithZeroAmount(paidByAbonement);
                }
                // Falls back to 0 if no stack was set; this amount is what the mix-pay calculation
                // divides.
                decimal paidPartTotalCost = discountPriceStack != null ? discountPriceStack.Amount : 0;
                // Splits the charge into money and bonus parts using the incoming deltas; the
                // resulting deltas flow back to the caller.
                CalculateMixPayResult mixPayResult = MixPayControllerActivity
                            .CalculateMixPay(operationTime, procatService, client, inventoryCategory, paidPartTotalCost,moneyDelta,bonusDelta,null);

                // The pledge goes back only on a paid return; the free branch skips it.
                ReturnMoneyPledge(ts, procatService, client, operationTime, orderDetail, moneyProcat, moneyClient);
                procatResult = ProcatReturnCoreResult.Create(mixPayResult);
                // Stays 0 when abonements cover the whole period, because CalcDiscount is not
                // called.
                procatResult.TotalCost = totalCost;
                procatResult.PriceStack = ps;
            }
            else
            {
                // A free return does no abonement, tariff or pledge work, and all result amounts
                // are zero.
                setPriceContextsWithZeroAmount(TimeSpan.Zero);
                procatResult = ProcatReturnCoreResult.Create(null);
            }

            // Moves one unit of the item from the client back to the service point's super
            // account.
            InventoryController.PrepareInventoryMove(ts, procatService, inventory, procatSA, 1, operationTime);

            // Records the accumulated minutes against the service point's stock for this category.
            ProcatCategoryStockActivity.Execute(procatService, minutesPayed, ts, procatCategoryStock, client, null);

            // Posts the payment with the discount context and stack chosen above, under
            // MoneyNotEnoughPolitics.Deny. It also passes the abonement substractions, which stay
            // null on a free return.
            ClientPayActivity.ClientPay(ts, 
            operationTime, 
            orderDetail.GiveOutTime,
            procatService, 
            client,
            discountPriceContext, 
            discountPriceStack,
            discountOwnerSafe,
            null,
            null,DiscountSource.ExternalDiscount, discount,
            true, procatResult.BonusAmountToAdd, procatResult.BonusAmountToPay, MoneyNotEnoughPolitics.Deny, 
            procatResult.MoneyAmountToPay, false, substracts, false);


            return procatResult;
        }

        /// <summary>
        /// Looks up the pledge held for this inventory and transfers its sum from the service
        /// point's money back to the client's money.
        /// </summary>
        private static void ReturnMoneyPledge(
            TransactionStack ts, 
            ServicePoint sp, 
            SuperAccount client, 
            DateTime operationTime, 
            OrderDetail orderDetail,
            Money moneyProcat,
            Money moneyClient)
        {
            PriceStack ps;
            PriceContext pc;
            MoneyPledge moneyPledge;
            MoneyPledgeDetail moneyPledgeDetail;
            decimal sum;
            var inventory = client.FindAccountStock(orderDetail.InventoryId);
            MoneyPledgeReturn.GetPledge(ts, sp, moneyProcat, inventory, client, operationTime, false, true, out ps, out pc, out moneyPledge, out moneyPledgeDetail, out sum);
            // When no pledge detail is found, nothing is transferred.
            if (moneyPledgeDetail != null)
                MoneyTransferActivity.Transfer(sp,
                                               typeof (Money),
                                               moneyProcat, moneyClient, client,
                                               ts, sum, operationTime, false, pc, ps, false);
        }


        /// <summary>
        /// Sets the geography on the stack itself as well as passing it to StartMasterTransaction.
        /// </summary>
        private static void BeginMasterTran(TransactionStack ts, ServicePoint sp, 
            SuperAccount saFrom, 
            SuperAccount saTo, 
            DateTime operationTime, Geography place)
        {
            ts.CurrentPlace = place;
            TransactionController.StartMasterTransaction(ts, sp, saFrom, saTo, place, operationTime,false);
        }


        /// <summary>
        /// Compares give-out plus abonement time against the boosted end time. For example,
        /// give-out 10:00 with 1h paid and a boosted end of 12:00 gives 11:00 &lt; 12:00, which is
        /// true, so pricing is needed.
        /// </summary>
        private static bool IsNotAllPaidByAbonement(DateTime operationTime, DateTime fromDateTime,
            TimeSpan timePaidByAbonement)
        {
            return fromDateTime + timePaidByAbonement < InitPriceContextActivity.GetEndTimeWithBoost(fromDateTime,operationTime);
        }

        /// <summary>
        /// The out pc and ps come from the tariff calculation over facilityForMoneyPay. The
        /// separate zero-amount context built over procatCategory serves only the discount
        /// decision. totalCost is the tariff stack's amount before any discount.
        /// </summary>
        private static void CalcDiscount(
            ServicePoint servicePoint, 
            SuperAccount client, 
            SuperAccount discountOwnerSafe, 
            Category procatCategory, 
            Category facilityForMoneyPay,
            DateTime operationTime, DateTime fromDateTime,
            TimeSpan fromShift,TimingScheduleTime? timingScheduleTime,
           out PriceStack ps,out PriceContext pc,out decimal discountAmount, out decimal totalCost)
        {
            TimeTariffActivity.Calculate(client, facilityForMoneyPay, null, fromDateTime, operationTime,
                                         fromShift, out pc, out ps, operationTime,
                                         timingScheduleTime, true, null);
            totalCost = ps.Amount;

            CheckRights.FindClientDiscountActivity.Find(discountOwnerSafe, out Discount discount, out DiscountType discountType);

            PriceContext priceContext = InitPriceContextActivity.InitPriceContext(client, fromDateTime, operationTime,
                                                                                  0, procatCategory, null, fromShift,
                                                                                  true, operationTime);
            priceContext.TimingScheduleTime = timingScheduleTime;


            DecideClientDiscountResult r = DiscountClientDecideActivity.DecideClientDiscount(null, discount, servicePoint, client, true,
                                                                                  priceContext, ps,
                                                                                  0, 0);

            discountAmount = r.Amount;
        }

    }

    /// <summary>
    /// Carries the mix-pay amounts to ClientPay and the caller, plus the tariff cost and stack of a
    /// paid return.
    /// </summary>
    public class ProcatReturnCoreResult
    {
        public decimal MoneyDelta { get; set; }
        public decimal BonusDelta { get; set; }
        public decimal BonusAmountToAdd { get; set; }
        public decimal BonusAmountToPay { get; set; }
        public decimal MoneyAmountToPay { get; set; }
        public decimal TotalCost { get; set; }
        public PriceStack PriceStack { get; set; }

        /// <summary>
        /// A null mix-pay result leaves every amount at 0, which is how a free return is
        /// represented.
        /// </summary>
        public static ProcatReturnCoreResult Create(CalculateMixPayResult mpr)
        {
            var res = new ProcatReturnCoreResult();
            if (mpr != null)
            {
                res.BonusAmountToAdd = mpr.BonusAmountToAdd;
                res.BonusAmountToPay = mpr.BonusAmountToPay;
                res.MoneyAmountToPay = mpr.MoneyAmountToPay;
                res.MoneyDelta = mpr.MoneyDelta;
                res.BonusDelta = mpr.BonusDelta;
            }
            return res;
        }

    }
}
