/*
 * Adapts the non-generic ITransactionBuilder call to the typed Build. It first queues the
 * resolver's extra database action, if there is one, and then casts the resolver to T.
 */
using Belvinix.Common;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.Seller;
using Belvinix.Core.Data.Model.Ticket;
using BLToolkit.Data;

namespace Belvinix.Core.Seller
{
    /// <summary>
    /// Создание транзакций при продаже товаров
    /// </summary>
    /// <typeparam name="T">Тип, с помощью которого настраивается продажа</typeparam>
    public abstract class TransactionBuilder<T> : ITransactionBuilder
        where T : IParameterResolver
    {
        public abstract void Build(TransactionStack ts, T resolver);

        void ITransactionBuilder.Build(TransactionStack ts, IParameterResolver resolver)
        {
            // Both the property and the action it returns may be null; ConstantParameterResolver
            // leaves the property null.
            if (resolver.AdditionalActions != null)
            {
                var adt = resolver.AdditionalActions();
                if (adt != null)
                    ts.AdditionalDbActions.Add(adt);
            }
            // If the resolver does not implement T, this cast throws InvalidCastException, and the
            // extra action added above stays in ts.
            Build(ts, (T)resolver);
        }
    }
}
