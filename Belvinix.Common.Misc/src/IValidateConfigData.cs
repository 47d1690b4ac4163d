namespace Belvinix.Common.Misc
{
	/// <summary>
	/// Валидация элементов конфигурации.
	/// Вызывается перед сохранением в базу.
	/// Если элемент некорректен,
	/// должен сгенерировать исключение.
	/// </summary>
	public interface IValidateConfigData
	{
		/// <summary>
		/// Throws when the element is invalid; returning normally means it may be saved.
		/// </summary>
		void Validate();
	}
}
