using System;

namespace ALVITIA.Common.Log
{
    public interface ISimpleLogger : IDisposable
    {
        void ToLog(Object inSender, String inMethodName, Exception inException);
        void ToLog(Object inSender, String inMethodName, string inData);
        void ToLog(Object inSender, String inMethodName, string inFormat, params object[] inArgs);
        void ToLogBinary(Object inSender, RecordType inDirection, Byte[] inData);
        /// <summary>
        /// inIndex and inLen pick a slice of inData to write, for logging part of a buffer.
        /// </summary>
        void ToLogBinary(Object inSender, RecordType inDirection, Byte[] inData, int inIndex, int inLen);
    }

    /// <summary>
    /// Open, close and send/receive outcomes are grouped in threes and fours. Version is pinned to
    /// 15, so new members placed before it must not reach that value.
    /// </summary>
    public enum RecordType
    {
        BeginOpen,
        EndOpen,
        FailOpen,

        BeginClose,
        EndClose,
        FailClose,

        Send,
        Receive,
        FailSend,
        FailReceive,

        Version = 15
    }
}
