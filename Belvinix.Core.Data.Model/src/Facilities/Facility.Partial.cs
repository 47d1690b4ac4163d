/*
 * Models a service charge as an account stock whose category is its FacilityType. The name and tag
 * are read through that type, so the type must be set before either is used.
 */
namespace Belvinix.Core.Data.Model.Facilities
{
	using ALVITIA.Common;
	using Belvinix.Common;
	using Seller;
	using Properties;
	using Tariffs;
	using BLToolkit.Mapping;
	using BLToolkit.Reflection;
	using Belvinix.Core.Data.Model.Base;

	/// <summary>
	/// Сервисный сбор
	/// </summary>
	public abstract class Facility : AccountStock, IAccountTag, ITag
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		protected Facility()
		{
			// AcceptChanges runs after the assignment so that a freshly built object starts with
			// no pending edits.
			FacilityType = TypeAccessor<FacilityType>.CreateInstance();
			AcceptChanges();
		}

		/// <summary>
		/// Тип сервисного сбора
		/// </summary>
		[MapIgnore]		
		public FacilityType FacilityType 
		{
			get { return (FacilityType)StockCategory; }
			set { StockCategory = value; }
		}

		/// <summary>
		/// Имя объекта учета.
		/// </summary>
		[MapIgnore]
		public override string Name
		{
			get
			{
				// Shows an error text when there is no type, and a no-name text when the type's
				// name is empty.
				return FacilityType == null ? Resources.DisplayError : string.IsNullOrEmpty(FacilityType.Name) ? Resources.NoName2 : FacilityType.Name;
			}
			// The setter ignores the value because the name always comes from the type.
			set
			{
			}
		}

		/// <summary>
		/// Связанный тэг 
		/// </summary>
		public Tag Tag
		{
			// This throws if FacilityType is null. The setter ignores any value.
			get { return FacilityType.Tag; }
			set { }
		}

		public override string ToString()
		{
			return string.Format("{0}, {1} (ID={2})", typeof (Facility).Name, Amount, Id);
		}
	}
}
