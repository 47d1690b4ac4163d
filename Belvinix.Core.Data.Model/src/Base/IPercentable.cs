/*
 * Contract for objects carrying a settable IsPercent flag.
 */
namespace Belvinix.Core.Data.Model.Base
{
    public interface IPercentable
    {
        bool IsPercent { get; set; }
    }
}
