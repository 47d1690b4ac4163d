/*
 * Holds the outcome of a rental calculation, either a successful decimal result or a failure
 * message, and exposes it only through ToString.
 */
using Belvinix.Core.Properties;

namespace Belvinix.Core.SkiLease
{
    internal struct ProcatCalcResult
    {
        private bool Success { get; set; }
        private decimal Result { get; set; }
        private string Message { get; set; }


        /// <summary>
        /// ": this()" zero-initializes the struct so that its auto-properties can be assigned in
        /// the constructor.
        /// </summary>
        public ProcatCalcResult(decimal result)
            : this()
        {
            Success = true;
            Result = result;
            Message = null;
        }


        public ProcatCalcResult(string message)
            : this()
        {
            Success = false;
            Result = -1;
            Message = message;
        }


        public override string ToString()
        {
            return GetResultDescriber().ToString();
        }



        private object GetResultDescriber()
        {
            if (Success)
            {
                return Result;
            }
            // The failure text is the resource prefix followed directly by the message.
            return Resources.MSG_NOT_CALCED + Message;
        }
    }
}
