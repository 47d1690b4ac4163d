/*
 * Extends the count-ticket resolver with a delegate for the abonement amount and one producing an
 * abonement init callback.
 */
namespace Belvinix.Core.Seller
{
    using System;

    using Belvinix.Core.Data.Model.Abonements;
    using Belvinix.Core.Data.Model.Seller;

    public interface IAbonementParameterResolver : ICountTicketParameterResolver, IParameterResolver
    {
        Func<decimal> AbonementAmount { get; }

        Func<Action<Abonement>> Init { get; }
    }
}
