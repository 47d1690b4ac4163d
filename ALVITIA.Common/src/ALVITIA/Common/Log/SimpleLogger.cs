/*
 * Formats each log record as one text line and writes it to System.Diagnostics.Trace. Every
 * overload ends in the string overload of ToLog, which adds the timestamp and the "sender.method:"
 * prefix. Exceptions are logged through their ToString text, and binary data as hex pairs, with
 * the direction name in the method slot.
 */
using System;
using System.Diagnostics;

namespace ALVITIA.Common.Log
{
    public interface ISimpleLogger : IDisposable
    {
        void ToLog(Object inSender, String inMethodName, Exception inException);
        void ToLog(Object inSender, String inMethodName, string inData);
        void ToLog(Object inSender, String inMethodName, string inFormat, params object[] inArgs);
        void ToLogBinary(Object inSender, RecordType inDirection, Byte[] inData);
        void ToLogBinary(Object inSender, RecordType inDirection, Byte[] inData, int inIndex, int inLen);
    }

    /// <summary>
    /// Простой журнал: записи со временем, источником и методом уходят в System.Diagnostics.Trace
    /// (куда именно - задают слушатели трассировки в конфигурации приложения)
    /// </summary>
    public class SimpleLogger : ISimpleLogger
    {
        public void ToLog(Object inSender, String inMethodName, Exception inException)
        {
            // A null exception throws NullReferenceException here, so nothing is written.
            ToLog(inSender, inMethodName, inException.ToString());
        }

        public void ToLog(Object inSender, String inMethodName, string inData)
        {
            // The timestamp is local time with milliseconds. A null sender or method name prints
            // as empty text.
            Trace.WriteLine(String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}.{2}: {3}", DateTime.Now, inSender, inMethodName, inData));
        }

        public void ToLog(Object inSender, String inMethodName, string inFormat, params object[] inArgs)
        {
            // The format placeholders must match inArgs; "{1}" with one argument throws
            // FormatException.
            ToLog(inSender, inMethodName, String.Format(inFormat, inArgs));
        }

        public void ToLogBinary(Object inSender, RecordType inDirection, Byte[] inData)
        {
            // Logs the whole array. A null array throws.
            ToLogBinary(inSender, inDirection, inData, 0, inData.Length);
        }

        public void ToLogBinary(Object inSender, RecordType inDirection, Byte[] inData, int inIndex, int inLen)
        {
            // Bytes {0x0A, 0xFF} are logged as "0A-FF". Throws if the index and length go past the
            // array.
            ToLog(inSender, inDirection.ToString(), BitConverter.ToString(inData, inIndex, inLen));
        }

        public void Dispose()
        {
            // Only flushes the Trace listeners; the logger is still usable afterwards.
            Trace.Flush();
        }
    }

    /// <summary>
    /// Members up to FailReceive take the values 0 to 9; Version is set to 15 explicitly.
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
