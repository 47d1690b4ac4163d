/*
 * Builds a Kursovka from a prepared transaction stack and queues its database write on that stack.
 * AddKursovka resolves the client, then walks the stack in groups split by NextMasterTransaction.
 * For each group it keeps the last goods entry leaving the service point's own stock and the last
 * entry touching a money stock. AnalyzeMt turns each group into per-unit details that share the
 * money amount evenly. The record is saved later, through InsertOrUpdate, when the stack runs its
 * AdditionalDbActions.
 */
using System;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.EditableObjects;
using Belvinix.Common;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Controllers.TransactionStuff;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Kursovki;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Transaction;

namespace Belvinix.Core.Controllers
{
    public class KursovkaController
    {
        [NotNull]
        public static Kursovka AddKursovka([NotNull] TransactionStack stack, [NotNull] ServicePoint sp, [NotNull] Card card)
        {
            if (stack == null)
                throw new ArgumentNullException("stack");

            if (card == null)
                throw new ArgumentNullException("card");
            
            if (sp == null)
                throw new ArgumentNullException("sp");

            SuperAccount client = null;
            // If the card and its owner are both committed and the owner is a person, that owner
            // is the client. Otherwise the client is the owner of the card with the same code that
            // the stack moves somewhere.
            if ( card.IsCommitted && card.Owner.IsCommitted  && card.Owner.Type == Belvinix.Common.SuperAccountType.Person )
            {
                client = card.Owner;
            }
            else
            {
                var selected = from s in stack
                               let c = s.To as Card
                               where c != null && c.Code == card.Code
                               select s;

                // SingleOrDefault throws if more than one stack entry targets a card with this
                // code, and yields null if none does.
                var first = selected.SingleOrDefault();
                if (first != null && first.To != null)
                    client = first.To.Owner;
            }

            if( client == null)
                throw new InvalidOperationException("Клиент не найден");

            var kursovka = Stock.CreateInstance<Kursovka>();

            TransactionInfo goodEntry = null,
                moneyEntry = null;

            foreach (var ti in stack)
            {
                // A new master transaction starts here, so the previous group is flushed before
                // its entries are reset. At the first entry both entries are still null, so
                // AnalyzeMt does nothing.
                if (ti.NextMasterTransaction)
                {
                    AnalyzeMt(kursovka, goodEntry, moneyEntry);
                    goodEntry = null;
                    moneyEntry = null;
                }

                // Товарная проводка - товар уходит со стока организации точки продажи к получателю.
                if (ti.To != null && ti.From != null && sp.SuperAccount.Equals(ti.From.Owner) && ti.From.StockType.IsGood())
                {
                    goodEntry = ti;
                }
                var isToMoney = false;
                // Money counts as the destination of a double-sided entry, as the source of a
                // one-sided entry with no target, or as the source of an insert-or-update. Other
                // transaction types never count.
                switch (ti.TransactionType)
                {
                    case TransactionType.DoubleSided:
                        isToMoney = ti.To != null && IsCanBeInKursovka(ti.To);
                        break;
                    case TransactionType.OneSided:
                        isToMoney = ti.To == null && ti.From != null && IsCanBeInKursovka(ti.From);
                        break;
                    case TransactionType.InsertOrUpdate:
                        isToMoney = ti.From != null && IsCanBeInKursovka(ti.From);
                        break;
                }

                if (isToMoney)
                {
                    moneyEntry = ti;
                }
            }

            // Flushes the last group, which no following marker closes.
            AnalyzeMt(kursovka, goodEntry, moneyEntry);

            kursovka.Owner = client;

            kursovka.Details.ForEach( a=> a.SellServicePointId = sp.Id);

            // The Kursovka is written later, using the DbManager that the stack passes to its
            // additional actions.
            stack.AdditionalDbActions.Add( a=> InsertOrUpdate(a, kursovka));

            return kursovka;
        }

        private static void AnalyzeMt(Kursovka k, TransactionInfo goodEntry, TransactionInfo moneyEntry)
        {
            if (goodEntry == null)
                return;
            
            // Groups whose goods come from a non-organization owner produce no details.
            if (!goodEntry.From.Owner.IsOrganization)
            {
                return;
            }

            // Non-positive quantities are treated as one unit. For example, goods amount 3 with
            // money 300 gives three details costing 100 each; with no money entry each costs 0.
            var amount = goodEntry.Amount;
            if (amount <= 0)
                amount = 1;

            var ok = moneyEntry == null ? 0 : moneyEntry.Amount;
            for (var i = 0; i < amount; i++)
            {
                var kd = Stock.CreateInstance<KursovkaDetail>();
                kd.Owner = k;
                kd.SetTarget(goodEntry.To ?? goodEntry.From);
                kd.Cost = ok / amount;
                k.Details.Add(kd);
            }
        }

        private static bool IsCanBeInKursovka(AccountStock stock)
        {
            if (stock == null)
                return false;

            switch (stock.StockType)
            {
                case Belvinix.Common.StockName.Money:
                case Belvinix.Common.StockName.MoneyDepositAccounting:
                case Belvinix.Common.StockName.MoneyOffBalance:
                    return true;
            }

            return false;
        }

        public static void InsertOrUpdate(DbManager db, Kursovka kursovka)
        {
            var da = KursovkaAccessor.CreateInstance();
            if (kursovka.IsCommitted)
                da.Update(db, kursovka);
            else
                da.Insert(db, kursovka);
        }
    }
}
