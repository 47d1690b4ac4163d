/*
 * Tracks pledged money in one currency, which is kept as the stock category, together with details
 * that record amounts given out to target account stocks and their returns. Amount is never
 * stored; it is the sum of the details without a ReturnTime. The static finders narrow a list of
 * account stocks to pledges of one currency, then ask each pledge for its earliest open detail for
 * a target; GetPledgeAmount reports that detail's amount.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>
    /// Залоги в валюте.
    /// </summary>
    [DebuggerDisplay("{StockType} #{Id}. {StockCategory.Name}" + DbgDisplayPostfix)]
    public abstract class MoneyPledge : AccountStock, IHasDetails<MoneyPledge, MoneyPledgeDetail>
    {
        /// <summary>
        /// Shared tail of the DebuggerDisplay text, internal so it is visible across the assembly.
        /// </summary>
        internal const string DbgDisplayPostfix = " Details: {Details.Count}, Amount: {Amount}, side: {Owner.Type}, Load: {LoadState}";

        protected MoneyPledge()
        {
            Details = new DetailsCollection<MoneyPledge, MoneyPledgeDetail> ( this );
            Currency = CreateInstance<Currency>();

            // Called last so that creating the details collection and the default Currency is not
            // recorded as a pending edit.
            AcceptChanges ( );
        }

        /// <summary>
        /// Валюта залога.
        /// </summary>
        [BLToolkit.Mapping.MapIgnore ( )]
        public Currency Currency
        {
            // Currency is a typed view of StockCategory, and the cast requires StockCategory to
            // hold a Currency.
            get { return ( Currency ) StockCategory; }
            set { StockCategory = value; }
        }

        /// <summary>
        /// В списке залогов (владельца) находит залог с указанной валютой, по которому дается/брается
        /// определенный вид дохода указанной цели.
        /// <para>Синонимы: дает, выдает, берет, получает.</para>
        /// </summary>
        /// <param name="owner">Список залогов, или владелец залогов.</param>
        /// <param name="currency">Валюта.</param>
        /// <param name="target">Цель.</param>
        /// <returns>Детализированный залог, который одновременно удовл. требованиям: 1) связан с этой валютой, 2) по нему есть детализация, 3) по этой детализации осуществляется выдача, 4) цель детализации указанная.</returns>
        public static MoneyPledgeDetail FindOpenDetail ( IEnumerable<AccountStock> owner, Currency currency, AccountStock target )
        {
            // Pledges are searched in list order, and the first one with an open detail for the
            // target wins; later pledges are not examined.
            return FindAll ( owner, currency )
                .Select ( moneyPledge => moneyPledge.FindOpenDetail ( target.Id ) )
                .Where ( ret => ret != null )
                .FirstOrDefault ( );
        }

        public static MoneyPledgeDetail FindOpenDetail ( AccountStock target, Currency currency )
        {
            // Searches the account stocks of the target's own owner.
            return FindOpenDetail ( target.Owner.AccountStocks, currency, target );
        }

        public static decimal GetPledgeAmount ( AccountStock target, Currency currency )
        {
            MoneyPledgeDetail det = FindOpenDetail ( target, currency );
            // Returns the amount of the single earliest open detail, not a sum, and 0 when none
            // exists.
            return det == null ? Decimal.Zero : det.Amount;
        }

        public static List<MoneyPledge> FindAll ( IEnumerable<AccountStock> stocks, Currency currency )
        {
            // Non-pledge stocks become null in the pair and are dropped; the currency match uses
            // Currency.Equals, and the input order is kept.
            return stocks.Select ( stock => new { stock, stockT = stock as MoneyPledge } )
                .Where ( a => a.stockT != null && a.stockT.Currency.Equals ( currency ) )
                .Select ( a => a.stockT )
                .ToList ( );
        }

        public static MoneyPledge Find ( IEnumerable<AccountStock> pledges, Currency currency )
        {
            return FindAll ( pledges, currency ).FirstOrDefault ( );
        }

        /// <summary>
        /// Сумма всех детализаций без даты возврата.
        /// </summary>
        public override decimal Amount
        {
            // For example, open details of 100 and 30 plus a returned one of 50 give 130;
            // assignments are ignored.
            get { return GetDetailsTotalAmount (); }
            set { }
        }

        public MoneyPledgeDetail FindOpenDetail ( int targetId )
        {
            // Among the open details for the target, the one given out earliest is chosen.
            return Details.Where ( curDetail => curDetail.TargetAccountStockId == targetId && !curDetail.IsReturned )
                .OrderBy ( curDetail => curDetail.GiveOutTime )
                .FirstOrDefault ( );
        }

        public MoneyPledgeDetail FindOpenDetail ( AccountStock target )
        {
            if ( target == null )
                throw new ArgumentNullException ( );
            return FindOpenDetail ( target.Id );
        }

        public IEnumerable<MoneyPledgeDetail> FindClosedDetails ( int targetId )
        {
            // The query is deferred, so it reflects Details as they are when it is enumerated.
            return Details.Where ( curDetail => curDetail.TargetAccountStockId == targetId && curDetail.IsReturned );
        }

        public IEnumerable<MoneyPledgeDetail> FindClosedDetails ( AccountStock target )
        {
            if ( target == null )
                throw new ArgumentNullException ( );
            return FindClosedDetails ( target.Id );
        }

        /// <summary>
        /// Детализации. Детализации залогов в валюте - начисления и возвраты сумм.
        /// </summary>
        [BLToolkit.Mapping.MapIgnore ( )]
        public DetailsCollection<MoneyPledge, MoneyPledgeDetail> Details { get; private set; }

        public static MoneyPledge CreateInstance ( )
        {
            return CreateInstance<MoneyPledge> ( );
        }

        public decimal GetDetailsTotalAmount ( )
        {
            return Details.Where ( detail => !detail.ReturnTime.HasValue ).Sum ( detail => detail.Amount );
        }

        public override bool BlocksClientDelete ( bool isTotalDelete, DateTime when )
        {
            // Deletion is blocked while any detail is still open, whatever kind of delete or date
            // is requested.
            return Details.Any ( a => !a.IsReturned );
        }
    }
}
