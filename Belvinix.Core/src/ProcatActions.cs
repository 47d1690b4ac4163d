/*
 * Give-out and return actions, numbered from one, so zero is neither.
 */
namespace Belvinix.Core
{
    public enum ProcatActions
    {
        GiveOut = 1,

        Return = 2
    }
}
