/*
 * Contract for account stocks that hold a settable parent AccountStock.
 */
namespace Belvinix.Core.Data.Model.Base
{
    public interface ISubCategoriedAccountStock
    {
        AccountStock Parent { get; set; }
    }
}
