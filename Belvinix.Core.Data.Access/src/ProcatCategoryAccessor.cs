using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Procat;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Класс ProcatCategoryAccessor.
	/// </summary>
	public abstract class ProcatCategoryAccessor : CategoryAccessorBase<ProcatCategory, Category, ProcatCategoryAccessor>
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcatCategoryAccessor" /> class.
        /// </summary>
		protected ProcatCategoryAccessor()
		{
		}
	}
}
