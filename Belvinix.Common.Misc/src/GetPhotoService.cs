/*
 * Loads a client's photo from a folder of JPEG files named by client id and returns an in-memory
 * bitmap copy, so the file is released as soon as loading ends. GetPhoto builds the path and
 * checks that the file exists, GetBitmapCopy duplicates the pixels, and CopyProps carries
 * resolution and metadata across where the platform allows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using Belvinix.Common.Misc.JetBrains.Annotations;

namespace Belvinix.Common.Misc
{
    public class GetPhotoService : IGetPhotoService
    {
        protected string _dataPath;
        protected string _photoPath;

        public GetPhotoService(string dataPath, string photoPath)
        {
            _photoPath = photoPath;
            _dataPath = dataPath;
        }

        [CanBeNull]
        public virtual Image GetPhoto(int clientId)
        {
            string fileName = GetFileName(clientId);
            string fullName = Path.Combine(_photoPath, fileName);

            if (!File.Exists(fullName))
                return null;

            // Image.FromFile keeps the file open until the image is disposed; returning a copy and
            // disposing the original lets the file be replaced or deleted while the photo is in
            // use.
            using (Image original = Image.FromFile(fullName))
            {
                return GetBitmapCopy(original);
            }
        }

        protected static Bitmap GetBitmapCopy([NotNull] Image img)
        {
            if (img == null)
                throw new ArgumentNullException("img");

            // The Bitmap constructor copies pixels only, so resolution and property items are
            // copied separately.
            Bitmap bmp = new Bitmap(img);
            CopyProps(img, bmp);
            return bmp;
        }

        private static void CopyProps([NotNull] Image src, [NotNull] Bitmap tgt)
        {
            // https://social.msdn.microsoft.com/Forums/vstudio/en-US/61077995-fb1b-4557-92be-3b305149d3e1/problem-about-bitmap-costructor-in-gdi?forum=csharpgeneral

            // JPEG без плотности (JFIF density 0) libgdiplus читает с разрешением 0, а его SetResolution не примет:
            // копия остается со своим
            if (src.HorizontalResolution > 0 && src.VerticalResolution > 0)
                tgt.SetResolution(src.HorizontalResolution, src.VerticalResolution);

            foreach (PropertyItem prop in src.PropertyItems)
                try
                {
                    tgt.SetPropertyItem(prop);
                }
                catch (NotSupportedException)
                {
                    // libgdiplus не хранит метаданные (EXIF) в растре в памяти: копия уходит без них
                }
        }

        /// <summary>
        /// Format g0 prints the integer in general form, for example client 42 gives 42.jpg and
        /// client -5 gives -5.jpg.
        /// </summary>
        public static string GetFileName(int clientId)
        {
            return string.Format("{0:g0}.jpg", clientId);
        }
    }
}
