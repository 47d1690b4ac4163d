/*
 * Pairs an integer StockId with a StockTypeId of type StockName to describe a stock.
 */
using Belvinix.Common;

namespace Belvinix.Core.Data.Model.Interfaces
{
    public interface IStockDescriptor
    {
        int StockId { get; set; }

        StockName StockTypeId { get; set; }
    }
}
