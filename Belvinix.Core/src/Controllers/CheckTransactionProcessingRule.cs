/*
 * Selects the transaction processing rules whose goods and payment conditions match a master
 * transaction and whose usage limit within a time window is not yet reached for the account, and
 * maps a rule's prize stock type to a parameter resolver. Satisfied applies EstGood first to the
 * rule's goods list and then to its payment list. It then applies Check, which counts the rule's
 * log entries in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using Belvinix.Common;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.SkiRules;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Data.Model.Users;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.MeansOfPay.ServicePointActivities;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.Controllers
{
    using Belvinix.Core.Data.Model.Seller;
    using Belvinix.Core.Seller.ParameterResolvers;

    public static class CheckTransactionProcessingRule
    {
        private static bool Check(DbManager db, int transactionProcessingRuleId, int superAccountId, int maxusing, int minutes)
        {
            DateTime now = DateTime.Now;
            // The minute span is split into remainder minutes, hours and days. For example, 1440
            // gives 0, 0 and 1, while 90 gives 30, 1 and 0.
            int seconds = minutes % 60;
            int hours = (minutes - seconds) / 60;

            int days = hours / 24;
            hours = hours % 24;

            TimeSpan todate = new TimeSpan(0, 0, minutes, 0);
            DateTime from = now.Subtract(todate);

            // When the span is a whole number of days, the window counts calendar days including
            // today. 1440 starts at today's midnight, and 2880 starts at yesterday's midnight. A
            // span of 0 also starts at today's midnight.
            if (seconds == 0 && hours == 0)
            {
                from = now.AddDays(-Math.Max(0, days - 1)).Date;
            }

            // Usage counts entries logged for this rule and account between the window start and
            // now. The rule stays available while the count is below maxusing, so a maxusing of 0
            // or less never passes.
            int count = db.GetTable<TransactionProcessingRuleLog>()
                .Count(_ => _.TransactionProcessingRuleId == transactionProcessingRuleId && _.SuperAccountId == superAccountId && _.Time <= now && _.Time >= from);

            return count < maxusing;
        }

        public static IEnumerable<TransactionProcessingRule> Satisfied(this IEnumerable<TransactionProcessingRule> rules, MasterTransaction mastertransaction, bool clientTo = true)
        {
            using (var db = new DbManager())
            {
                // The result is materialized before the DbManager is disposed, because the
                // overload it calls filters lazily and queries db only during enumeration.
                return Satisfied(rules, db, mastertransaction, clientTo).ToList();
            }
        }

        public static IEnumerable<TransactionProcessingRule> Satisfied(this IEnumerable<TransactionProcessingRule> rules,
            DbManager db,
            MasterTransaction mastertransaction,
            bool clientTo = true)
        {
            // If either party of the transaction is 0, no rule can match.
            if (mastertransaction.SuperAccountTo == 0 || mastertransaction.SuperAccountFrom == 0)
            {
                return Enumerable.Empty<TransactionProcessingRule>();
            }
            // The same clientTo is used for both lists, but the detail sides are swapped for
            // payments. With clientTo true, goods must move from the organization to the client
            // and payment must move from the client to the organization.
            IEnumerable<TransactionProcessingRule> allitems = rules.Where(rule => EstGood(mastertransaction, rule.ListGoods, clientTo, clientTo)
                                                                                  && EstGood(mastertransaction, rule.ListPayment, clientTo, !clientTo));

            // The usage limit is counted for the receiving account when clientTo is true, and for
            // the sending account otherwise.
            return allitems.Where(rule => Check(db, rule.TransactionProcessingRuleId,
                clientTo ? mastertransaction.SuperAccountTo : mastertransaction.SuperAccountFrom, rule.MaxUsed,
                rule.SpanMinutes));
        }

        private static bool EstGood(MasterTransaction mastertransaction,
            IEnumerable<TransactionProcessingRule.AccountStockRule> listGoods, bool masterclientTo, bool clientTo)
        {
            int superaccountfrom = masterclientTo ? mastertransaction.SuperAccountFrom : mastertransaction.SuperAccountTo;
            int superaccounttomaster = masterclientTo ? mastertransaction.SuperAccountTo : mastertransaction.SuperAccountFrom;

            foreach (TransactionProcessingRule.AccountStockRule good in listGoods)
            {
                foreach (TransactionDetail tdetale in mastertransaction.Details)
                {
                    // clientTo picks which side of each detail is the organization's stock (accti)
                    // and which is the client's (acct).
                    AccountStock accti = clientTo ? tdetale.StockInfoFrom : tdetale.StockInfoTo;
                    AccountStock acct = clientTo ? tdetale.StockInfoTo : tdetale.StockInfoFrom;

                    // Both stocks must be in the rule's category. The client side must belong to
                    // the expected client and the other side to the expected organization, and the
                    // detail amount must reach MinAmount.
                    if (acct != null
                        && accti != null
                        && good.CategoryId == acct.StockCategory.Id
                        && acct.Owner.IsClient
                        && acct.Owner.Id == superaccounttomaster
                        && accti.StockCategory.Id == good.CategoryId
                        && accti.Owner.IsOrganization
                        && accti.Owner.Id == superaccountfrom
                        && tdetale.Amount >= good.MinAmount)
                    {
                        // A stock type match on either side is enough. The first matching detail
                        // ends the search.
                        if (accti.StockType == good.StockName || good.StockName == acct.StockType)
                        {
                            return true;
                        }
                    }
                }
            }

            // An empty list never matches, so a rule with no goods or no payments is never
            // satisfied.
            return false;
        }

        public static IParameterResolver ToResolver(this TransactionProcessingRule rule, MasterTransaction mt)
        {
            // The 30-day abonement kinds get the Abonement resolver and the 420- and 720-minute
            // kinds get the CountTicket resolver. Any other prize type throws.
            switch (rule.PrizeGoodStockType)
            {
                case StockName.Abonement1Zone30Days:
                case StockName.Abonement1Zone30DaysExtended:
                    return new Belvinix.Core.Seller.ParameterResolvers.TransactionRuleParameterResolver.Abonement(rule, mt);
                case StockName.Abonement1Zone420Minutes:
                case StockName.Abonement1Zone720Minutes:
                    return new Belvinix.Core.Seller.ParameterResolvers.TransactionRuleParameterResolver.CountTicket(rule, mt);
                default:
                    throw new InvalidOperationException($"{rule.PrizeGoodStockType} is not a known type for selling by rule");
            }
        }
    }
}
