/*
 * Tests whether the process may listen on an HTTP URL and, when it may not, registers a URL
 * reservation through netsh. CheckCanListen opens and closes a throwaway WCF host on the address
 * and caches the addresses that succeed. CheckAndAllowListen calls it only when OSHelper.IsNT6
 * holds, and falls back to AllowListenForAll on a denial.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

using ALVITIA.Common;

namespace Belvinix.Common.Misc
{
    public static class WcfHelper
    {
        /// <summary>
        /// Addresses that opened once; later calls skip the probe for them.
        /// </summary>
        private static readonly HashSet<Uri> _allowedUrl = new HashSet<Uri>();

        /// <summary>
        /// Проверить возможность прослушивания URL.
        /// </summary>
        /// <param name="baseAddress"></param>
        /// <returns></returns>
        public static bool CheckCanListen(Uri baseAddress)
        {
            try
            {
                if (_allowedUrl.Contains(baseAddress))
                {
                    return true;
                }
                // Only AddressAccessDeniedException maps to false; any other failure propagates to
                // the caller.
                var temp = new ServiceHost(new VoidService(), baseAddress);
                temp.Open();
                temp.Close();
                _allowedUrl.Add(baseAddress);
            }
            catch (AddressAccessDeniedException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Проверить возможность прослушивания URL и при необходимости разрешить его.
        /// </summary>
        /// <param name="baseAddress"></param>
        public static void CheckAndAllowListen(Uri baseAddress)
        {
            if (!OSHelper.IsNT6)
            {
                return;
            }
            if (!CheckCanListen(baseAddress))
            {
                AllowListenForAll(baseAddress);
            }
        }

        /// <summary>
        /// Разрешить слушать все.
        /// </summary>
        /// <param name="baseAddress"></param>
        public static void AllowListenForAll(Uri baseAddress)
        {
            var uriBuilder = new UriBuilder(baseAddress) {Host = "+"};
            var url = uriBuilder.ToString();
            // netsh expects a reservation URL that ends with a slash.
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            var procInfo = new ProcessStartInfo();
            procInfo.FileName = "netsh";
            procInfo.Arguments = "http add urlacl sddl=D:(A;;GX;;;S-1-1-0) url=" + url;
            // runas asks Windows for elevation, since adding a reservation needs administrator
            // rights; WaitForExit then blocks until netsh finishes.
            procInfo.Verb = "runas";
            procInfo.CreateNoWindow = true;
            procInfo.WindowStyle = ProcessWindowStyle.Hidden;

            var netsh = new Process {StartInfo = procInfo};
            netsh.Start();
            netsh.WaitForExit();
        }

        /// <summary>
        /// InstanceContextMode.Single is required when ServiceHost receives a ready-made instance;
        /// the single empty operation gives the contract something to expose.
        /// </summary>
        [ServiceContract]
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class VoidService
        {
            /// <summary>
            /// Пустой метод.
            /// </summary>
            [OperationContract]
            public void Void()
            {
            }
        }
    }
}
