/*
 * Records one terminal event with the terminal number, time, sum, nominal, count, action and
 * device.
 */
using System;
using BLToolkit.Mapping;
using Belvinix.Common;
using ALVITIA.Common.Caption;

namespace Belvinix.Core.Data.Model.Misc
{
    public class TerminalLog
    {
        public int TerminalNumber { get; set; }
        public decimal TotalSum { get; set; }
        public decimal Nominal { get; set; }
        public decimal Count { get; set; }
        public DateTime Time { get; set; }
        public TerminalAction Action { get; set; }
        public TerminalDevice Device { get; set; }
      

        /// <summary>
        /// Computed from Action and left out of database mapping.
        /// </summary>
        [MapIgnore]
        public string ActionName
        {
            // LocalizedEnumConverter turns the enum value into display text.
            get { return LocalizedEnumConverter.EnumToString(Action); }
        }

        [MapIgnore]
        public string DeviceName
        {
            // Same conversion as ActionName, applied to Device.
            get { return LocalizedEnumConverter.EnumToString(Device); }
        }
    }
}
