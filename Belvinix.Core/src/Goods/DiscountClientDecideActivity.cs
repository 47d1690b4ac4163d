/*
 * Decides whether a client's discount can be applied at a service point by matching the client's
 * discount against one of the same type held by the point. It can also compute the discount
 * amount, and otherwise reports a refusal or throws when strict checking is requested. The result
 * object carries the matched discounts, the allowed flag, the amount and the calculation details
 * back to the caller.
 */
using System;
using BLToolkit.Aspects;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;
using Belvinix.Core.Tarifficators;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Goods
{
    public class DiscountClientDecideActivity
    {
        public static DecideClientDiscountResult DecideClientDiscount(Discount spDiscount, Discount clientDiscount, ServicePoint sp,
                                                                                SuperAccount client, bool applyDiscount,
                                                                                PriceContext pc, PriceStack ps, CheckRightParam checkRightParam = CheckRightParam.Decent, decimal amount = 0.0m)
        {
            // A null client discount is replaced by the first discount stock on the client, so
            // callers may pass null to have it looked up.
            if (clientDiscount == null)
            {
                clientDiscount = client.FindFirst<Discount>();
            }
            // When a client discount exists, the passed-in service point discount is discarded and
            // re-read from the point by the client's discount type; with no client discount the
            // caller's value is kept.
            if (clientDiscount != null)
            {
                spDiscount = AccountStockHelper.FindAccountStockWithPrimaryProperty<Discount>(sp, clientDiscount.DiscountType);
            }
            bool isAllowed;
            bool dicountEqual = clientDiscount != null && spDiscount != null && clientDiscount.DiscountType.Equals(spDiscount.DiscountType);
            DiscountCalculateActivity.CalculateDiscountResult cdr = new DiscountCalculateActivity.CalculateDiscountResult();
            if (dicountEqual)
            {
                // Without applyDiscount the caller's amount argument passes through unchanged and
                // the calculation result stays a default instance.
                if (applyDiscount)
                {
                    cdr = DiscountCalculateActivity.CalculateDiscount(clientDiscount.DiscountType, pc, ps);
                    amount = cdr.DiscountAmount;
                }
                isAllowed = true;
            }
            else
            {
                // A mismatch always zeroes the amount, so a caller-supplied amount is not returned
                // on refusal.
                isAllowed = false;
                amount = 0;
                if (checkRightParam == CheckRightParam.Check)
                {
                    TerminateException te;
                    // Only the two one-sided cases get a discount-not-set exception; both missing,
                    // or both present with different types, fall to the generic exception.
                    if (clientDiscount == null && spDiscount != null)
                    {
                        te = new DiscountIsNotSetException(Resources.DiscountClientDecideActivity_DecideClientDiscount_DoDiscountForClient);
                    }
                    else if (clientDiscount != null && spDiscount == null)
                    {
                        te = new DiscountIsNotSetException(Resources.DiscountClientDecideActivity_DecideClientDiscount_NoDiscountForServicePoint);
                    }
                    else
                    {
                        throw new Exception(Resources.DiscountClientDecideActivity_DecideClientDiscount_NullValues);
                    }
                    throw te;
                }

            }
            return new DecideClientDiscountResult()
                       {
                           CalculateDiscountResult = cdr,
                           Amount = amount,
                           IsAllowed = isAllowed,
                           FoundClientDiscount = clientDiscount,
                           FoundSpDiscount = spDiscount
                       };
        }
    }

    public class DecideClientDiscountResult
    {
        public DiscountCalculateActivity.CalculateDiscountResult CalculateDiscountResult { get; set; }
        public Discount FoundSpDiscount;
        public Discount FoundClientDiscount;

        public bool IsAllowed;
        public decimal Amount;
    }

    public class PaidZoneVisitResult
    {
        public PaidZoneVisit ClientVisit;
        public PaidZoneVisit SpVisit;
        public bool IsAttendantPass;
        public DateTime NewOperationTime;
    }
}
