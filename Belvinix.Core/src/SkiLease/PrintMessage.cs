/*
 * Shows a pending message through the output for the given instance, then returns the result of
 * clearing it through WriteMessage. A null message passes through unchanged.
 */
using System;

namespace Belvinix.Core.SkiLease
{
    public class PrintMessage
    {
        public static MainLogicMessage MakeAction(MainLogicMessage targetStore, IProcatMainLogicOutput output,
            Guid instanceId)
        {
            if (targetStore != null)
            {
                output.CommandShowMessage(instanceId, targetStore);
                targetStore = WriteMessage.MakeAction(null, MainLogicMessage.MessageTypes.Information, targetStore,
                    WriteMessage.MsgActions.Clear);
            }
            return targetStore;
        }
    }
}
