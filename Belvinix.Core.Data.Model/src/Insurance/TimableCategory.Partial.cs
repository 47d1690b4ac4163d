namespace Belvinix.Core.Data.Model.Insurance
{
	using BLToolkit.DataAccess;
	using BLToolkit.Mapping;
	using Accounting;
	using Base;

	/// <summary>
	/// Категория, использующая <see cref="TimePattern"/>
	/// </summary>
	[MapField("TimePatternId", "TimePattern.Id")] 
	[Uploadable]
	public abstract class TimableCategory : Category, ITimePattern 
	{
		/// <summary>
		/// Шаблон активации
		/// </summary>
		[Belvinix.Common.Misc.DataAccess.Base.Relation] 
		public abstract TimePattern TimePattern { get; set; } 
	}
}
