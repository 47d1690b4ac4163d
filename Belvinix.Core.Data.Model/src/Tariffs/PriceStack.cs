/*
 * IAccountTag adds an Amount to ITag. IPrice.Calculate returns nothing, so its result has to pass
 * through its arguments.
 */
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Tariffs
{
    public interface IAccountTag : ITag
    {
        decimal Amount { get; set; }
    }

    public interface IPrice
    {
        void Calculate(TariffExtensionBase ext, BaseTariff tariff, PriceContext context, PriceStack price);
    }
}
