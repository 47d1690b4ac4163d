/*
 * Lets an object expose and replace its related SuperAccount through one property.
 */
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.Interfaces
{
    public interface ISuperAccount
    {
        SuperAccount SuperAccount { get; set; }
    }
}
