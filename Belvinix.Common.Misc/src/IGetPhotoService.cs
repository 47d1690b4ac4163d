using System.Drawing;

namespace Belvinix.Common.Misc
{
	/// <summary>
	/// Read-only access to a client's photo, looked up by client id.
	/// </summary>
	public interface IGetPhotoService
	{
		/// <summary>
		/// Получение фотографии клиента
		/// </summary>
		/// <param name="clientId">Id клиента</param>
		/// <returns>Изображение в виде GDI Image</returns>
		Image GetPhoto(int clientId);
	}
}
