using System;

namespace Belvinix.Common
{
	/// <summary>
	/// Атрибут используется в случаях когда сделки заключываются без подяиси 
	/// заказчика,либо доверенного лица.В таком случае на акт заказчик ставит подпись
	/// при это получается ,что помимо ФИО заказчика требуется ещю поставить данные
	/// подписавшегося (Например Сотрудник торгового центра ставит подпись и заказчик)
	///
	///  В практике также возможна подпись от имени юридического лица, и некоторыми сотрудниками со 
	///  стороны клиента
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class SignedAttribute : Attribute
	{
		/// <summary>
		/// Порядок поля. Чем меньше тем выше по приоритету
		/// </summary>
		public int Order
		{
			get; set;
		}

		/// <summary>
		/// Order ranks signer fields. A lower number means a higher priority.
		/// </summary>
		public SignedAttribute(int order)
		{
			Order = order;
		}
	}
}
