namespace Belvinix.Core.Data.Model.Facilities
{
	using BLToolkit.Mapping;
	using BLToolkit.TypeBuilder;
	using Belvinix.Core.Data.Model.Base;

	/// <summary>
	/// Тип сервисного сбора
	/// </summary>
	[MapField("TagId", "Tag.Id")]
	public abstract class FacilityType : Belvinix.Core.Data.Model.Accounting.Category, ITimeDelay, ITag
	{
		/// <summary>
		/// This is created through Map, so the abstract members get BLToolkit-generated
		/// implementations and Parameter defaults.
		/// </summary>
		public static FacilityType CreateInstance()
		{
			return Map.CreateInstance<FacilityType>();
		}

		/// <summary>
		/// Взимать ли плату при считывании
		/// </summary>
		public abstract bool PayOnRead { get; set; } 

		/// <summary>
		/// Разрешается ли автоматическая продажа при вставке в счет клиента
		/// </summary>
		public abstract bool AllowAutoSell { get; set; } 

		/// <summary>
		/// Учитываемый вес строке в отчете об операциях по типам активностей и событий для кол-ва проходов
		/// </summary>
		[Parameter(1f)]
		public abstract float ReportWeight { get; set; } 

		/// <summary>
		/// Временная задержка после считывания в секундах
		/// </summary>
		[Parameter(300)]
		public abstract float TimeDelay { get; set; }

		/// <summary>
		/// Тэг
		/// </summary>
		/// <remarks>Свойство нужно объявить, иначе BLToolkit попытается подставить <see cref="Stock.Tag"/></remarks>
		public abstract Tag Tag { get; set; }
	}
}
