/*
 * A controller in the hardware tree, reached through its Port and owning its Readers; IsActive and
 * Type can be set.
 */
using System;

namespace DordaRex.Hardware
{
    /// <summary>
    /// Контроллер
    /// </summary>
    public interface IController : ICommunicationBase
    {
	ControllerType Type{ get; set; }
	int Code { get; set; }
	bool IsActive{ get; set; }	
	ICommunicationPort Port{ get; set; }
	IReader[] Readers { get; }
    }
}
