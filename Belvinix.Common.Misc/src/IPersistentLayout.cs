using System.Xml.Linq;
using Belvinix.Common.Misc.JetBrains.Annotations;

namespace Belvinix.Common.Misc
{
	/// <summary>
	/// Сохранение раскладки экрана
	/// </summary>
	public interface IPersistentLayout
	{
		/// <summary>
		/// Загрузка раскладки экрана
		/// </summary>
		/// <param name="sourceXml">Раскладка в виде xml</param>
		void LoadLayout([NotNull]XElement sourceXml);

		/// <summary>
		/// Сохранение раскладки в виде xml.
		/// Метод вызывается перед закрытием окна.
		/// </summary>
		XElement SaveLayout(XElement lastSaved);

		/// <summary>
		/// Восстановление раскладки по умолчанию
		/// </summary>
		void ResetLayout();
	}
}
