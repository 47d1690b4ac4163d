/*
 * A UnifiedPass that also carries a request id, set once at construction and written into its log
 * string together with the creation time and card.
 */
using System;
using DordaRex.Hardware;

namespace DordaRex
{
    public sealed class CommonUPass : UnifiedPass
    {
	/// <summary>
	/// Wraps the raw code in a new McuCard, then chains to the McuCard constructor.
	/// </summary>
	public CommonUPass(int inRequestId, IReader inReader, string inCardCode, DateTime inPassTime) 
		: this (inRequestId, inReader, new McuCard(inCardCode), inPassTime) { }

        public CommonUPass(int inRequestId, IReader inReader, McuCard inCardCode, DateTime inPassTime) : base(inReader, inCardCode, inPassTime) { RequestID = inRequestId; }

        public int RequestID { get; private set; }
        
        public override string ToString() { return string.Format("Time:{0};ReqID:{1};Card:{2};", GetCreationTime().ToShortTimeString(), RequestID, CardData); }
    }
}
