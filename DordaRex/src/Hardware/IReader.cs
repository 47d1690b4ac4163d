/*
 * Leaf of the hardware tree: a reader linked back to its Controller, with its regime, entry flag,
 * direction and card code conversion.
 */
using ALVITIA.Common.CardStuff;

namespace DordaRex.Hardware
{    
    /// <summary>
    /// Считыватель (Ctrl#.Reader.)
    /// </summary>
    public interface IReader : ICommunicationBase
    {
	ReaderRegime Regime { get; set; }
	EntryType Entry { get; set; }
	int Code { get; set; }
	IController Controller { get; set; }	
	CodeConvert CodeConvert { get; set; }
        Direction DirectionCode { get; set; }
    }
}
