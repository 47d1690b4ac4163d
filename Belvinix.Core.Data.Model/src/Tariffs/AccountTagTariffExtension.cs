namespace Belvinix.Core.Data.Model.Tariffs
{
	using System;
	using System.Linq;
	using BLToolkit.Mapping;
	using BLToolkit.TypeBuilder;

	/// <summary>
	/// Тарифное расширение для числовых тегов аккаунтов
	/// </summary>
	[MapField("TariffExtensionId", "Id")]
	public abstract class AccountTagTariffExtension : TariffExtensionBase
	{
		public AccountTagTariffExtension()
		{
			Type = ExtensionType.Number;
			AcceptChanges();
		}

		/// <summary>
		/// Создает новый экземпляр
		/// </summary>
		/// <returns>Опция расширения</returns>
		public static AccountTagTariffExtension CreateInstance()
		{
			return CreateInstance<AccountTagTariffExtension>();
		}

		/// <summary>
		/// Текстовое описание
		/// </summary>
		[MapIgnore]
		public override string Description
		{
			get { return string.Format(Properties.Resources.AccountTagTariffExtension_Description, Tag.Name, Number); }
		}

		/// <summary>
		/// Рассчитывает стоимость в указанном тарифном контексте
		/// </summary>
		protected override void CalculatePrice(TariffExtensionBase tariffExtension, BaseTariff tariff, PriceContext context, PriceStack price)
		{
			var ext = tariffExtension as AccountTagTariffExtension;
			if (ext == null)
				throw new ArgumentException("ext");

			// Pricing starts as not allowed; only the selected branch goes on to set a price.
			price.Allow = false;

			var tag = context.Tags[Tag];
			if (tag == null)
			{
				context.StopExtensions = true;
				context.StopBranch = true;
				return;
			}

			// The tag amount is truncated to int. Siblings whose Number is at most that amount are
			// sorted in descending order, so the largest threshold wins; for example, an amount of
			// 7.9 with thresholds 0, 5 and 10 selects 5.
			var condition = (int)tag.Amount;
			var selected =
				ext.Parent.Select(e => new {e, ae = e as AccountTagTariffExtension}) // Проекция родительских расширений
					.Where(a => a.ae != null && a.ae.Number <= condition) // Берем бранчи с тегами совместимыми по сравнению
					.OrderByDescending(a => a.ae.Number) // Упорядочиваем по убыванию
					.Select(a => a.e as AccountTagTariffExtension) // Приводим обратно
					.ToList(); // Материализуем проекцию
			
			// No threshold fits, so the whole group is stopped.
			if(selected.Count == 0)
			{
				context.StopExtensions = true;
				context.StopBranch = true;
				return;
			}

			// Each sibling runs this check, and only the one with the largest fitting threshold
			// goes on; the others end their own branch only.
			if(selected[0] != this)
			{
				context.StopBranch = true;
				return; // Выбрали совсем не свою ветку
			}

			context.StopExtensions = true;
			base.CalculatePrice(selected[0], tariff, context, price);
		}
	}
}
