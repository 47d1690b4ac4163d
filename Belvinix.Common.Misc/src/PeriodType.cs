/*
 * Period kinds with explicit, non-sequential integer codes rather than positional values.
 */
namespace Belvinix.Common.Misc
{
    public enum PeriodType
    {
        Day = 100,
        Month = 109,
        Week = 119
    }
}
