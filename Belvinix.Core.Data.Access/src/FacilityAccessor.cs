/*
 * Declares an abstract accessor for Facility records stored as AccountStock; everything beyond the
 * protected constructor comes from the generic base class.
 */
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Facilities;

namespace Belvinix.Core.Data.Access
{
	public abstract class FacilityAccessor : AccountStockAccessorBase<Facility, AccountStock, FacilityAccessor>
	{
		protected FacilityAccessor() { }
	}
}
