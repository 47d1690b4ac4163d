using System;
using System.Drawing;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Adds saving to photo access. Implementations own disposable resources, so callers must
    /// dispose the service when finished.
    /// </summary>
    public interface IPhotoService : IDisposable, IGetPhotoService
    {
        /// <summary>
        /// Сохранение фотографии клиента
        /// </summary>
        /// <param name="photo">Изображение в виде GDI Image</param>
        /// <param name="clientId">Id клиента</param>
        void Save(Image photo, int clientId);
        /// <summary>
        /// Получения фотографии клиента
        /// </summary>
        /// <param name="clientId">Id клиента</param>
        /// <returns>Изображение в виде GDI Image</returns>
        Image Photo(int clientId);
    }
}
