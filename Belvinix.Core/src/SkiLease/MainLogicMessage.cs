using System;
using System.Runtime.Serialization;

namespace Belvinix.Core.SkiLease
{
    /// <summary>
    /// Сообщение бизнес логики проката для клиентской части: текст и его вид.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://vendor.example/ski2")]
    public class MainLogicMessage
    {
        /// <summary>
        /// Вид сообщения; значения упорядочены по важности (при сложении сообщений берётся большее).
        /// </summary>
        [DataContract(Namespace = "http://vendor.example/ski2")]
        public enum MessageTypes
        {
            [EnumMember]
            Information,
            [EnumMember]
            Warning,
            [EnumMember]
            Error
        }

        public MainLogicMessage(string message, MessageTypes messageType)
        {
            Message = message;
            MessageType = messageType;
        }

        [DataMember]
        public string Message { get; private set; }

        [DataMember]
        public MessageTypes MessageType { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}: {1}", MessageType, Message);
        }
    }
}
