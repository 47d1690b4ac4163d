using System.Diagnostics;
using Belvinix.Common.Misc.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Объект, имеющий в придачу <see cref="Category"/> ещё и <code>Code</code>
    /// </summary>
    [Linked]
    [DebuggerDisplay("{StockType} #{Id}. {StockCategory.Name}" + DbgDisplayPostfix)]
    [NonUpdatableEx(FieldName = "Code", OnInsert = false, OnUpdate = false, OnTransactionUpdate = true)]
    public abstract class CategoriedStockWithCode : AccountStock
    {
        /// <summary>
        /// Debugger view adds the code to the base stock display.
        /// </summary>
        private const string DbgDisplayPostfix = " Code: {Code}, Amount: {Amount}, side: {Owner.Type}, Load: {LoadState}";

        /// <summary>Код объекта</summary>
        /// <remarks>Не является ключем</remarks>
        public abstract string Code { get; set; }
    }
}
