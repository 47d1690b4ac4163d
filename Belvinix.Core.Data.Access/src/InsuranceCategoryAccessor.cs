/*
 * Declares an insurance category accessor whose whole behaviour comes from its generic base class.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Insurance;

namespace Belvinix.Core.Data.Access
{
    public class InsuranceCategoryAccessor : ITimableDataAccessorBase<InsuranceCategory, TimableCategory, InsuranceCategoryAccessor>
    {
    }
}
