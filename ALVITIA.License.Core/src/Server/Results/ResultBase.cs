/*
 * Common reply shape for license server operations: a success flag and a message.
 */
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
    /// <summary>
    /// Результат операции сервера лицензий. По умолчанию операция успешна.
    /// </summary>
    [DataContract]
    public class ResultBase
    {
        public ResultBase() : this(true, null)
        {
        }

        /// <summary>
        /// A message alone marks failure, so new ResultBase("x") has Success false.
        /// </summary>
        public ResultBase(string message) : this(false, message)
        {
        }

        public ResultBase(bool success, string message)
        {
            Success = success;
            Message = message;
        }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
