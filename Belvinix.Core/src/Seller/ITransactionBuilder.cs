/*
 * Build receives a transaction stack and a resolver supplying the parameters to fill it.
 */
namespace Belvinix.Core.Seller
{
    using Belvinix.Core.Controllers;
    using Belvinix.Core.Data.Model.Seller;

    public interface ITransactionBuilder
    {
        void Build(TransactionStack ts, IParameterResolver resolver);
    }
}
