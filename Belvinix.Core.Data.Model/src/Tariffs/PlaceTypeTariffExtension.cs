namespace Belvinix.Core.Data.Model.Tariffs
{
	using Belvinix.Core.Data.Model.Base;
	using BLToolkit.Mapping;
	using BLToolkit.TypeBuilder;

	/// <summary>
	/// Тарифное расширение, отвечающее за указание типа предоставляемого места
	/// при обслуживании на парковочной зоне
	/// </summary>
	public abstract class PlaceTypeTariffExtension : TariffExtensionBase
	{
		#region PlaceTypeTariffExtensionProperties
		public abstract int? PlaceTypeId { get; set; }

		[MapIgnore]
		public abstract string PlaceTypeName { get; set; }
		#endregion

		protected PlaceTypeTariffExtension()
		{
			// AcceptChanges makes setting Type in the constructor leave the new extension clean.
			Type = ExtensionType.PlaceType;
			AcceptChanges();
		}

		/// <summary>
		/// Создает новый экземпляр
		/// </summary>
		/// <returns>Опция расширения</returns>
		public static PlaceTypeTariffExtension CreateInstance()
		{
			return CreateInstance<PlaceTypeTariffExtension>();
		}

		/// <summary>
		/// Создает новый экземпляр
		/// </summary>
		/// <param name="ptype">Тип парковочного места</param>
		/// <returns>Опция расширения</returns>
		public static PlaceTypeTariffExtension CreateInstance(PlaceBooking.PlaceType ptype)
		{
			var ext = CreateInstance();
			// An uncommitted place type has no usable Id, so it is stored as null and shown with
			// the generic description.
			ext.PlaceTypeId = ptype.IsCommitted ? (int?)ptype.Id : null;
			ext.PlaceTypeName = ext.PlaceTypeId == null ? Properties.Resources.PlaceTypeTariffExtension_Description : ptype.Name;
			return ext;
		}

		#region Overrides of TariffExtensionBase

		/// <summary>
		/// Текстовое описание
		/// </summary>
		[MapIgnore]
		public override string Description
		{
			get
			{
				// A null Id and an Id of zero both mean "any place type".
				return (PlaceTypeId == 0 || PlaceTypeId == null) ? Properties.Resources.PlaceTypeTariffExtension_Description : PlaceTypeName;
			}
		}

		/// <summary>
		/// Клонирование
		/// </summary>
		public override object Clone()
		{
			var clone = (PlaceTypeTariffExtension)base.Clone();
			clone.PlaceTypeId = PlaceTypeId;
			clone.PlaceTypeName = PlaceTypeName;
			return clone;
		}

		/// <summary>
		/// Рассчитывает стоимость в указанном тарифном контексте
		/// </summary>
		protected override void CalculatePrice(TariffExtensionBase tariffExtension, BaseTariff tariff, PriceContext context, PriceStack price)
		{
			var ext = tariffExtension as PlaceTypeTariffExtension;
			if(ext == null) 
				throw new System.ArgumentException("ext");

			// An extension with any place type still matches a context with no place type. Every
			// other mismatch stops this branch and marks the price as not allowed.
			if(!ext.PlaceTypeId.Equals(context.PlaceTypeId) )
			{
				if((ext.PlaceTypeId != null && ext.PlaceTypeId.Value != 0) || context.PlaceTypeId != null)
				{
					context.StopBranch = true;
					price.Allow = false;
					return;
				}
			}

			// On a match, the remaining sibling extensions are skipped and pricing continues
			// inside this branch.
			context.StopExtensions = true;
			base.CalculatePrice(tariffExtension, tariff, context, price);
		}
		#endregion
	}
}
