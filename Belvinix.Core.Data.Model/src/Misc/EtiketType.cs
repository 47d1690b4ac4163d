/*
 * Lists label printer models as the integers 0 to 5, with None as -1.
 */
namespace Belvinix.Core.Data.Model.Misc
{
    public enum EtiketType
    {
        None = -1,
        Zebra = 0,
        DataMax = 1,
        TUP500 = 2,
        VirtualTicket = 3,
        ZebraLP2824 = 4,
        ToshibaBSa4TM = 5,
    }
}
