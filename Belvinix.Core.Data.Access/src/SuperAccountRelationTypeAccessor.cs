/*
 * Accessor for SuperAccountRelationType whose only change to the base behaviour is Insert.
 */
using Belvinix.Common;
using BLToolkit.DataAccess;
using BLToolkit.Common;
using BLToolkit.Aspects;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Common.Misc.DataAccess.Base;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Access.Base;

namespace Belvinix.Core.Data.Access
{
	public class SuperAccountRelationTypeAccessor : StockDataAccess<SuperAccountRelationType, SuperAccountRelationTypeAccessor>
	{
			public override int Insert(DbManager db, SuperAccountRelationType newObj)
			{
				InsertLinqIdentity(db, newObj);
				newObj.AcceptChanges();
				// The constant 1 is returned whatever identity InsertLinqIdentity generated.
				return 1;
			}	
	}
}
