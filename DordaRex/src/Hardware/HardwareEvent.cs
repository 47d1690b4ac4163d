/*
 * Record of one hardware or server event; each constructor stamps the local current time and the
 * shared default server name, and every other field is left for the caller to fill, with the
 * nullable ids staying null.
 */
using System;
namespace DordaRex.Hardware
{
    public class HardwareEvent
    {
        /// <summary>
        /// Public and writable, so a change affects only events created afterwards.
        /// </summary>
        public static string DefaultServerName = "ServerName";

        public HardwareEvent() { Ctor(); }
        public HardwareEvent(HardwareEventType inEventType)
        {
            Ctor();
            EventType = inEventType;
        }

        public DateTime Time { get; set; }
        public HardwareEventType EventType { get; set; }
        public string ServerName { get; set; }
        public int? ControllerId { get; set; }
        public int? ReaderId { get; set; }
        public byte[] RawData { get; set; }
        public int? UserId { get; set; }
        public string WorkstationName { get; set; }
        public string Comment { get; set; }
        public string Card { get; set; }
        
        private void Ctor()
        {
            Time = DateTime.Now;
            ServerName = DefaultServerName;
        }
    }
}
