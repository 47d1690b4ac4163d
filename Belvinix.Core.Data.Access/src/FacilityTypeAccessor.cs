/*
 * Declares the facility-type accessor, with all of its behaviour inherited from
 * CategoryAccessorBase and the accounting Category as its parent.
 */
using BLToolkit.DataAccess;
using BLToolkit.Data;
using Belvinix.Core.Data.Access.Base;

using Belvinix.Core.Data.Model.Facilities;
namespace Belvinix.Core.Data.Access
{
	public abstract class FacilityTypeAccessor : CategoryAccessorBase<FacilityType, Belvinix.Core.Data.Model.Accounting.Category,  FacilityTypeAccessor>
	{
		
		
	}
}
