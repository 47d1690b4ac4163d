using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Procat;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Класс ProcatCategoryStockAccessor.
	/// </summary>
	public abstract class ProcatCategoryStockAccessor : AccountStockAccessorBase<ProcatCategoryStock, AccountStock, ProcatCategoryStockAccessor>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcatCategoryStockAccessor" /> class.
        /// </summary>
		protected ProcatCategoryStockAccessor()
		{
		}
	}
}
