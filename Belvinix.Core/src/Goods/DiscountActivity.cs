/*
 * Records a discount moving between a service point and a client as a transaction on the caller's
 * stack. The direction decides the path. For the service point side, the point's discount stock is
 * used directly and, when possible, paired with a committed client stock. The client side is
 * handed to DiscountClientDecideActivity. Implicit assignment derives the amount from the price
 * context and price stack, while explicit assignment uses the amount passed in. The method returns
 * the final amount and the discount stocks it ended with, so the caller can reuse them.
 */
using System;
using Belvinix.Core.Transaction;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Common.Misc;
using Belvinix.Core.Controllers;

// ReSharper disable RedundantNameQualifier

namespace Belvinix.Core.Goods
{
	public class DiscountActivity
    {
        /// <summary>
        /// Carries the result. For the client direction its fields come from the decision result.
        /// For the other directions they echo the caller's inputs, apart from an amount
        /// recalculated for implicit service point discounts.
        /// </summary>
        public class DiscountMoveResult
        {
            public decimal Amount;
            public Discount FoundSpDiscount;
            public Discount FoundClientDiscount;
        }

        public static DiscountMoveResult RegisterDiscountMoving(DiscountSource direction, DiscountAssignType assignType, CheckRightParam checkRightParam,  Discount spStock, Discount clientStock, ServicePoint sp, SuperAccount client, decimal discountAmount, PriceContext pc, PriceStack pStack, TransactionStack tStack, DateTime operationTime, bool isOffline)
        {
            bool isImplicit = assignType == DiscountAssignType.Implicit;
            // An explicit discount of zero records nothing: the direction is forced to None, and
            // the inputs are returned unchanged. An implicit discount with a zero amount is still
            // processed, because its amount is calculated later.
            if (assignType == DiscountAssignType.Explicit && discountAmount == 0) direction = DiscountSource.None;
            switch (direction)
            {
                case DiscountSource.Sp:

                    if (spStock != null)
                    {
                        PriceStack resultPriceStack = null;
                        PriceContext resultPriceContext = null;

                        // Only implicit assignment recomputes the amount and supplies a price
                        // stack and context. For explicit assignment both stay null, and the
                        // caller's discountAmount is stacked as given.
                        if (assignType == DiscountAssignType.Implicit)
                        {
                            var calcDiscRes = DiscountCalculateActivity.CalculateDiscount(spStock.DiscountType, pc, pStack);
                            discountAmount = calcDiscRes.DiscountAmount;
                            resultPriceStack = calcDiscRes.PriceStack;
                            resultPriceContext = calcDiscRes.PriceContext;
                        }

                        Discount foundClientStock = null;

                        /*скидка организации, без карты*/
                        if (client != null)
                        {
                            // The client stock is looked up only when a client is given; without
                            // one, the discount is taken from the service point alone.
                            var assertSpRightsResult = spStock.AssertSpRights(clientStock, sp, client);

                            foundClientStock = assertSpRightsResult.FoundClientStock;
                        }

                        // A double-sided move needs a client stock that exists and is committed.
                        // Otherwise the amount is taken from the service point stock by a
                        // one-sided transaction with no counterpart.
                        if (foundClientStock != null && foundClientStock.IsCommitted)
                        {
                            TransactionController.AddToStack(tStack,
                                                                                sp,
                                                                                TransactionType.DoubleSided,
                                                                                spStock,
                                                                                foundClientStock,
                                                                                amount: discountAmount,
                                                                                operationTime: operationTime,
                                                                                isAllowChanges: true,
                                                                                isOffline: isOffline,
                                                                                priceStack: resultPriceStack,
                                                                                priceContext: resultPriceContext);
                        }
                        else
                        {
                            TransactionController.AddToStack(tStack,
                                                                                sp,
                                                                                TransactionType.OneSided,
                                                                                spStock,
                                                                                null,
                                                                                amount: discountAmount,
                                                                                operationTime: operationTime,
                                                                                isAllowChanges: true,
                                                                                isOffline: isOffline,
                                                                                priceStack: resultPriceStack,
                                                                                priceContext: resultPriceContext);

                        }
                    }
                    else if (checkRightParam == CheckRightParam.Throw)
                    {
                        // A missing service point discount is an error only when the caller asked
                        // for Throw. With any other setting, this branch stacks nothing and
                        // returns quietly.
                        throw new DiscountIsNotSetException(Properties.Resources.DiscountActivity_RegisterDiscountMoving_NoDiscountForServictPoint);
                    }

                    break;
                case DiscountSource.Client:

                    // The decision receives the implicit flag, the price context, the price stack
                    // and the caller's amount. It returns the allowed flag, the amount, the found
                    // stocks and the calculation result used below.
                    var discountClientDecideActivityResult = DiscountClientDecideActivity.DecideClientDiscount(spStock, clientStock, sp, client, isImplicit, pc, pStack, checkRightParam, discountAmount);

                    // A transaction is stacked only when the decision allows it, using the price
                    // stack and context from the calculation result.
                    if (discountClientDecideActivityResult.IsAllowed)
                    {
                        TransactionController.AddToStack(tStack,
                                                                                sp,
                                                                                TransactionType.DoubleSided,
                                                                                discountClientDecideActivityResult.FoundSpDiscount,
                                                                                discountClientDecideActivityResult.FoundClientDiscount,
                                                                                amount: discountClientDecideActivityResult.Amount,
                                                                                operationTime: operationTime,
                                                                                isAllowChanges: true,
                                                                                isOffline: isOffline,
                                                                                priceStack: discountClientDecideActivityResult.CalculateDiscountResult.PriceStack,
                                                                                priceContext: discountClientDecideActivityResult.CalculateDiscountResult.PriceContext);
                    }

                    // The decision's stocks and amount replace the inputs even when the move was
                    // not allowed, so the returned result reflects what the decision found.
                    spStock = discountClientDecideActivityResult.FoundSpDiscount;
                    clientStock = discountClientDecideActivityResult.FoundClientDiscount;
                    discountAmount = discountClientDecideActivityResult.Amount;

                    break;

                case DiscountSource.None:
                    // no discount
                    break;
                default:
                    // Any other direction value is rejected.
                    throw new NotSupportedException(direction.ToString());
            }

            // For the Sp direction, the returned client discount is the clientStock argument, not
            // the stock found through AssertSpRights.
            return new DiscountMoveResult { Amount = discountAmount, FoundSpDiscount = spStock, FoundClientDiscount = clientStock };
        }
    }
}
