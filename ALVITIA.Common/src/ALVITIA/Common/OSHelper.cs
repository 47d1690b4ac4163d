/*
 * Reports which Windows version is running and picks a directory for application data. On NT 6 and
 * later, an application installed under a Program Files directory gets the separate data
 * directory; in every other case its own directory is used. The version checks read
 * Environment.OSVersion on each call, and GetAppDataPath combines them with Program Files paths
 * read from environment variables.
 */
using System;
using System.IO;

namespace ALVITIA.Common
{
    /// <summary>
    /// Информация о текущей ОС
    /// </summary>
    public static class OSHelper
    {
        /// <summary>
        /// Информация об ОС
        /// </summary>
        public static OperatingSystem Current
        {
            get
            {
                return Environment.OSVersion;
            }
        }

        /// <summary>
        /// Если Windows NT 5.0 
        /// </summary>
        public static bool IsNT5
        {
            get
            {
                // True for any NT with major version 5 or higher, so 6.1 and 10.0 pass as well as
                // 5.x.
                return ( Current.Platform == PlatformID.Win32NT ) && ( Current.Version.Major >= 5 );
            }
        }

        /// <summary>
        /// Если Windows NT 6.0 
        /// </summary>
        public static bool IsNT6
        {
            get
            {
                if ( !IsNT5 ) return false;
                // Reached only on NT 5 or later, so 6.1 gives true and 5.1 gives false.
                return Current.Version.Major > 5;
            }
        }

        /// <summary>
        /// Возвращает безопасное расположение для хранения данных приложения/// </summary>
        /// <param name="appPath">Расположения приложения</param>
        /// <param name="appDataPath">Расположения данных</param>
        public static string GetAppDataPath(string appPath, string appDataPath)
        {
            // Защита от FileName
            if ( !string.IsNullOrEmpty(Path.GetFileName(appPath)) )
                appPath = Path.GetDirectoryName(appPath);

            // This always drops the last segment: "C:\Data\" becomes "C:\Data", while "C:\Data"
            // becomes "C:\".
            appDataPath = Path.GetDirectoryName(appDataPath);

            if ( String.IsNullOrEmpty(appPath) )
                throw new ArgumentException("appPath");

            // The check runs after trimming, so a root such as "C:\", which trims to null, is
            // rejected here.
            if ( String.IsNullOrEmpty(appDataPath) )
                throw new ArgumentException("appDataPath");

            if ( IsNT6 )
            {
                string programFiles = ProgramFiles();
                string programFilesx86 = ProgramFilesx86();

                // This is a plain ordinal substring match, so letter case must agree with the
                // environment variable's value.
                if ( appPath.Contains(programFiles) || appPath.Contains(programFilesx86) )
                {
                    // If the data directory is also under Program Files, neither path can be
                    // returned, and the call throws with both paths in the message.
                    if ( appDataPath.Contains(programFiles) || appDataPath.Contains(programFilesx86) )
                        throw new InvalidOperationException("Защищенные пути:\n"
                            + appPath + "\n"
                            + appDataPath
                            );

                    return appDataPath;
                }
            }

            return appPath;
        }

        /// <summary>
        /// Возвращает путь к каталогу x86 <c>ProgramFiles</c>
        /// </summary>
        private static string ProgramFilesx86()
        {
            // An 8-byte pointer means a 64-bit process, and PROCESSOR_ARCHITEW6432 is set for a
            // 32-bit process on 64-bit Windows; in both cases the x86 directory is
            // ProgramFiles(x86).
            if ( ( 8 == IntPtr.Size )
                || ( !String.IsNullOrEmpty(
                        Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")
                        ) ) )
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            // On a 32-bit system, both helpers return the same directory.
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        /// <summary>
        /// Возвращает путь к каталогу <c>ProgramFiles</c>.
        /// </summary>
        private static string ProgramFiles()
        {
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
    }
}
