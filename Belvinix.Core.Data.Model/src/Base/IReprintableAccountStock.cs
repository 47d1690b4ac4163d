/*
 * Narrow mapping onto the AccountStock table, exposing AccountStockId as Id and ExpectedExitTime
 * as ReprinTime.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.Base
{
    [TableName("AccountStock")]
    public interface IReprintableAccountStock
    {
        [MapField("AccountStockId")]
        int Id { get; set; }
        [MapField("ExpectedExitTime")]
        DateTime? ReprinTime { get; set; }
    }
}
