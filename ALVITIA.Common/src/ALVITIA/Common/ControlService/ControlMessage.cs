/*
 * Data contracts sent to monitoring panels. A ControlMessage names an object by Id and Caption and
 * carries a list of ControlInfo readings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ALVITIA.Common.ControlService
{
    /// <summary>
    /// Состояние контролируемого объекта
    /// </summary>
    public enum ControlStatus
    {
        OK,
        Warning,
        Error
    }

    /// <summary>
    /// Сообщение панели мониторинга: объект и его показания
    /// </summary>
    [DataContract]
    public class ControlMessage
    {
        /// <summary>
        /// An Id equal to ControlServiceManager.MAIN_DASH_ID, which is 0, marks the panel's main
        /// object.
        /// </summary>
        public ControlMessage(int id, string caption)
        {
            Id = id;
            Caption = caption;
            // Starts empty so a sender can add readings right away.
            Infos = new List<ControlInfo>();
        }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public List<ControlInfo> Infos { get; set; }
    }

    /// <summary>
    /// Одно показание: время, состояние и текст
    /// </summary>
    [DataContract]
    public class ControlInfo
    {
        /// <summary>
        /// Constructors are not run during data-contract deserialization, so a received object
        /// holds only its DataMember values.
        /// </summary>
        public ControlInfo(DateTime time, ControlStatus status, string text)
        {
            Time = time;
            Status = status;
            Text = text;
        }

        [DataMember]
        public DateTime Time { get; set; }

        [DataMember]
        public ControlStatus Status { get; set; }

        [DataMember]
        public string Text { get; set; }
    }
}
