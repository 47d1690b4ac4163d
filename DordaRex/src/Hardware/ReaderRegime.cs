/*
 * Working mode of a reader, held in IReader.Regime: by card, held open, blocked, or passive.
 */
using ALVITIA.Common.Caption;

namespace DordaRex.Hardware
{
    /// <summary>
    /// Режим считывателя
    /// </summary>
    public enum ReaderRegime
    {
        [CaptionAttribute("По карте")]
	Card,			// 0
        [CaptionAttribute("Открыт")]
	Open,			// 1
        [CaptionAttribute("Блокирован")]
	Close,			// 2
        [CaptionAttribute("Пассивный")]
	Passive,		// 3
    }
}
