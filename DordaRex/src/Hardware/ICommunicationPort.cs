/*
 * One link in the hardware tree: a port belongs to a computer and serves controllers, with Type
 * beside the Number, Speed, Ip and IpPort settings.
 */
using System;

namespace DordaRex.Hardware
{
    /// <summary>
    /// Порт связи
    /// </summary>
    public interface ICommunicationPort : ICommunicationBase
    {
	CommunicationType Type { get; set; }
	int Number { get; set; }
	int Speed { get; set; }
	string Ip { get; set; }
	int IpPort { get; set; }
	IComputer Computer{ get; }
	IController[] Controllers { get; }
    }
}
