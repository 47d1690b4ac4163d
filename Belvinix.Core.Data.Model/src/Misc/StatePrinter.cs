/*
 * Printer roles numbered 0 to 3, with None as 0 rather than -1.
 */
namespace Belvinix.Core.Data.Model.Misc
{
    public enum StatePrinter
    {
        None = 0,
        Bso = 1,
        TicketNoBso = 2,
        CheckPrinter = 3,
    }
}
