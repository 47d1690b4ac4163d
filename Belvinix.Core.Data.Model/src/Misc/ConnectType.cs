/*
 * Lists the ways a device can be connected, each with a Caption label; None is -1 and no member
 * has the value 1.
 */
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.Misc
{
    public enum ConnectType
    {
        /// <summary>Другой</summary>
        [Caption("Другой")]
        None = -1,

        /// <summary>Com порт</summary>
        [Caption("Com порт")]
        ComPort = 0,

        /// <summary>USB</summary>
        [Caption("Usb")]
        Usb = 2,

        /// <summary>TCP/IP</summary>
        [Caption("TCP/IP")]
        Tcp = 3,
    }
}
