/*
 * Names printer test routines, numbered implicitly from 0 (PrintBar) to 5 (FormatInsurance).
 */
namespace Belvinix.Core.Data.Model.Pos
{
    public enum PrinterTest
    {
        PrintBar,
        PrintGoods,
        PrintGroupGoods,
        PrintFromAccount,
        FormatFreeDoc,
        FormatInsurance,
    }
}
