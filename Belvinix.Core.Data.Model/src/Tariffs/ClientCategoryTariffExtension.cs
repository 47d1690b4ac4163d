/*
 * Limits a pricing branch to one client category. CalculatePrice compares this extension's
 * category Id with the one in the PriceContext. On a mismatch it stops only this branch and
 * disallows the price; on a match it sets StopExtensions and passes pricing to the base class.
 */
namespace Belvinix.Core.Data.Model.Tariffs
{
	using System;
	using Accounting;
	using BLToolkit.Mapping;
	using BLToolkit.TypeBuilder;
	using Common.Misc;

	/// <summary>
	/// Тарифное расширение, отвечающее за указание категории счета клиента
	/// </summary>
	[MapField("ClientCategoryId", "ClientCategory.Id")]
	public abstract class ClientCategoryTariffExtension : TariffExtensionBase
	{
		#region ClientCategoryTariffExtensionProperties
		[InstanceType(typeof(InstancedEditableValue<ClientCategory>))]
		public abstract ClientCategory ClientCategory { get; set; }
		#endregion

		public ClientCategoryTariffExtension()
		{
			// AcceptChanges after setting Type makes a new instance start out unmodified.
			Type = ExtensionType.ClientCategory;
			AcceptChanges();
		}

		/// <summary>
		/// Создает новый экземпляр
		/// </summary>
		/// <returns>Опция расширения</returns>
		public static ClientCategoryTariffExtension CreateInstance()
		{
			return CreateInstance<ClientCategoryTariffExtension>();
		}

		/// <summary>
		/// Создает новый экземпляр
		/// </summary>
		/// <param name="cat">Категория клиента</param>
		/// <returns>Опция расширения</returns>
		public static ClientCategoryTariffExtension CreateInstance(ClientCategory cat)
		{
			var ext = CreateInstance();
			ext.ClientCategory = cat;
			return ext;
		}

		/// <summary>
		/// Текстовое описание
		/// </summary>
		[MapIgnore]
		public override string Description
		{
			// Shows fallback text until the category is committed, then shows its name.
			get { return ClientCategory.IsNotCommitted ? Properties.Resources.ClientCategoryTariffExtension_Description_NoCategory : ClientCategory.Name; }
		}

		/// <summary>
		/// Клонирование
		/// </summary>
		public override object Clone()
		{
			var clone = (ClientCategoryTariffExtension)base.Clone();
			clone.ClientCategory = ClientCategory;
			return clone;
		}

		/// <summary>
		/// Рассчитывает стоимость в указанном тарифном контексте
		/// </summary>
		protected override void CalculatePrice(TariffExtensionBase tariffExtension, BaseTariff tariff, PriceContext context, PriceStack price)
		{
			var ext = tariffExtension as ClientCategoryTariffExtension;
			if (tariffExtension is ClientCategoryTariffExtension == false)
				throw new ArgumentException("ext");

			// Categories are matched by Id, not by reference. context.ClientCategory must not be
			// null, or this line throws.
			if (!ext.ClientCategory.Id.Equals(context.ClientCategory.Id))
			{
				context.StopBranch = true;
				price.Allow = false;
				return;
			}

			// Unlike the mismatch path, a match also sets StopExtensions before delegating.
			context.StopExtensions = true;
			base.CalculatePrice(tariffExtension, tariff, context, price);
		}
	}
}
