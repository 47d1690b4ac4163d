/*
 * Immutable payload for ClientWorker.ServerOperation, carrying which operation ran, the stage it
 * reached, and the message or exception.
 */
using System;

namespace ALVITIA.License.Core.Client
{
    public class ServerOperationEventArgs: EventArgs
    {
        #region Constructor
        public ServerOperationEventArgs(ServerOperationType operationType, OperationStage stage, string message, Exception exception)
        {
            OperationType = operationType;
            Stage = stage;
            Message = message;
            Exception = exception;
        }
        #endregion

        #region Properties
        public OperationStage Stage { get; private set; }
        public ServerOperationType OperationType { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Set only for the Error stage raised from a caught exception; null for stages derived
        /// from a result.
        /// </summary>
        public Exception Exception { get; private set; }
        #endregion
    }
}
