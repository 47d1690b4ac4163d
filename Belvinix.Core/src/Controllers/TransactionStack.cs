/*
 * Collects TransactionInfo entries into an ordered, enumerable list and holds the stack-wide
 * SuperAccount pair, current place and caller-supplied action lists that go with them. Each entry
 * passes through TransactionController.ValidateSoftwareLicense before it is appended. The detailed
 * Add overload builds an entry from its arguments plus the stack's CurrentPlace, From and To.
 * AcceptAllChanges and RejectAllChanges walk the collected entries' From and To objects.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data;
using System.Collections;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Controllers.TransactionStuff;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Transaction;

namespace Belvinix.Core.Controllers
{
    public class TransactionStack : IEnumerable<TransactionInfo>
    {
        /// <summary>
        /// Both stack-level accounts stay null here, so AcceptAllChanges only touches the entries'
        /// own From and To.
        /// </summary>
        public TransactionStack()
            : this(null, null)
        {
        }

        public TransactionStack(SuperAccount from)
            : this(from, null)
        {
        }
        
        /// <summary>
        /// The properties below hand out these same list instances, so callers add their actions to
        /// them directly.
        /// </summary>
        readonly List<Action<DbManager>> _additionalActions = new List<Action<DbManager>>();
        readonly List<TransactionInfo> _infos = new List<TransactionInfo>();
        readonly List<Action> _postTransactionActions = new List<Action>();

        public TransactionStack(SuperAccount from, SuperAccount to)
        {
            From = from;
            To = to;
        }

        internal SuperAccount From { get; set; }

        internal SuperAccount To { get; set; }

        [CanBeNull]
        public Geography CurrentPlace { get; set; }

        public List<Action<DbManager>> AdditionalDbActions
        {
            get { return _additionalActions; }
        }

        public List<Action> PostTransactionActions
        {
            get { return _postTransactionActions; }
        }

        /// <summary>
        /// Only internal code can assign this, and it stays null until it does.
        /// </summary>
        public List<MasterTransaction> MasterTransactions { get; internal set; }

        public int Count
        {
            get { return _infos.Count; }
        }

        public TransactionInfo this[int index]
        {
            get { return _infos[index]; }
        }

        public IEnumerator<TransactionInfo> GetEnumerator()
        {
            return _infos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _infos.GetEnumerator();
        }


        /// <summary>
        /// Only the entries' From and To are reverted, with "Id" passed to each call; unlike
        /// AcceptAllChanges, the stack-level From and To are left as they are.
        /// </summary>
        public void RejectAllChanges()
            {
            foreach (var transactionInfo in this)
            {
                if (transactionInfo.From != null)
                {
                    transactionInfo.From.RejectMemberChanges("Id");
                }

                if (transactionInfo.To != null)
                {
                    transactionInfo.To.RejectMemberChanges("Id");
                }
            }
        }

        /// <summary>
        /// Commits each entry's From and To first, then the stack-level From and To when they are
        /// set.
        /// </summary>
        public void AcceptAllChanges()
        {
            foreach (var transactionInfo in this)
            {
                if (transactionInfo.From != null)
                {
                    transactionInfo.From.AcceptChanges();
                }

                if (transactionInfo.To != null)
                {
                    transactionInfo.To.AcceptChanges();
                }
            }

            if (From != null)
            {
                From.AcceptChanges();
            }

            if (To != null)
            {
                To.AcceptChanges();
            }

        }

        internal void Add(ServicePoint sp, TransactionType transactionType, [CanBeNull]AccountStock from, [CanBeNull]AccountStock to,
            decimal amount, DateTime time, bool isOffline, bool needOmChange, PriceStack priceStack, PriceContext priceContext)
        {
            // CurrentPlace is read at the moment of the call, so it must be set before the Add
            // calls it should apply to; the stack's From and To go in as the entry's super
            // accounts.
            Add(new TransactionInfo(sp, from, to, amount, CurrentPlace, transactionType, From, To, time, isOffline, needOmChange, priceStack, priceContext)
                );
        }

        internal void Add(TransactionInfo transactionInfo)
        {
            // Validation runs before the append, so an entry that makes it throw is never stored.
            TransactionController.ValidateSoftwareLicense(transactionInfo);
            _infos.Add(transactionInfo);
        }

        public void AddRange(IEnumerable<TransactionInfo> infos)
        {
            // If one entry fails validation, the entries added before it stay in the stack.
            foreach (var info in infos)
            {
                Add(info);
            }
        }

        public void FillCheckDetailId()
        {
            foreach (var info in this)
            {
                // The id is copied only when it is nonzero: with Goods.CheckDetailId = 42 the
                // entry gets 42, while null Goods or an id of 0 leaves the entry's current value
                // unchanged.
                if (info.Goods != null && info.Goods.CheckDetailId != 0)
                {
                    info.CheckDetailId = info.Goods.CheckDetailId;
                }
            }
        }
    }
}
