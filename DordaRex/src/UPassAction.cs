/*
 * Stages of a pass as bit flags, plus the result codes reported with them.
 */
using System;

namespace DordaRex
{
    [Flags]
    public enum UPassAction
    {
        NoChecks     = 0x00000000,
        BeginAccess  = 0x00000001,
        EndAccess    = 0x00000002,
        /// <summary>
        /// Combined values: SuccessAccess is 1|2 = 3, SuccessComplete is 4|8 = 12, and SuccessCycle
        /// is all four bits, 15.
        /// </summary>
        SuccessAccess= 0x00000003,
        BeginComplete= 0x00000004,
        EndComplete  = 0x00000008,
        SuccessComplete = 0x0000000C,
        SuccessCycle = 0x0000000F,
        /// <summary>
        /// Прежние имена стадий: начало и успех начала прохода, окончание и успех окончания
        /// </summary>
        Begin = BeginAccess,
        /// <summary>
        /// Aliases share values, so SuccessBegin is EndAccess (2), not SuccessAccess.
        /// </summary>
        SuccessBegin = EndAccess,
        End = BeginComplete,
        SuccessEnd = EndComplete
    }

    public enum UPassResult
    {
        NonResult = 0,
        ServiceComplete = 1,
        ServiceTimeout = 2,
        Timeout = 3,
        NoAccess = 4
    }
}
