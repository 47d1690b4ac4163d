/*
 * Cash control kinds; None is -1, so default(CashControlType) is the other member.
 */
namespace Belvinix.Core.SkiKassir
{
    public enum CashControlType
    {
        None = -1,

        Trassir = 0
    }
}
