using System;
using System.Reflection;
using System.IO;

namespace System.Reflection
{
    /// <summary>
    /// Расширения для Assembly
    /// </summary>
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Расположения файла сборки
        /// </summary>
        /// <param name="assembly">Сборка</param>
        /// <returns>Путь</returns>
        public static string GetPath(this Assembly assembly)
        {
            // The folder holding the assembly file, from the same lookup as GetFileName.
            return Path.GetDirectoryName(GetFileName(assembly));
        }

        /// <summary>
        /// Расположения файла сборки
        /// </summary>
        /// <param name="assembly">Сборка</param>
        /// <returns>Файл</returns>
        public static string GetFileName(this Assembly assembly)
        {
            try
            {
                // Dynamic asm have no location
                if (!String.IsNullOrEmpty(assembly.Location))
                    return assembly.Location;
            }
            catch (NotSupportedException)
            {
                // Dynamic assembly - throw always
            }

            // Fallback when Location is empty or unsupported. CodeBase is a file URI, and
            // LocalPath turns it into a local path, escapes decoded.
            Uri uri = new Uri(assembly.CodeBase);
            return uri.LocalPath;
        }

        /// <summary>
        /// Загружает Uri
        /// </summary>
        /// <param name="uri">Uri</param>
        public static string GetFileFromUri(this Uri uri)
        {
            // Only file: URIs are accepted; any other scheme throws ArgumentException.
            if (!uri.Scheme.Equals("file", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException(string.Format("{0} - is not a file Uri", uri));

            // LocalPath gives the local file path, escapes decoded, without query or fragment.
            return uri.LocalPath;
        }
    }
}
