/*
 * Inserts or deletes an AccountStock detail under a ServicePoint master; the generic constraints
 * admit only ServicePoint and AccountStock types or their subtypes.
 */
using BLToolkit.Data;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Access.Base
{
	public interface IServicePointAccessor
	{
		int InsertDetail<TSp, TStock>(TSp master, TStock detail)
			where TSp : ServicePoint
			where TStock : AccountStock;
		int DeleteDetail<TSp, TStock>(TSp master, TStock detail)
			where TSp : ServicePoint
			where TStock : AccountStock;
		/// <summary>
		/// Same pair of operations, but run on the DbManager the caller passes in.
		/// </summary>
		int InsertDetail<TSp, TStock>(DbManager db, TSp master, TStock detail)
			where TSp : ServicePoint
			where TStock : AccountStock;
		int DeleteDetail<TSp, TStock>(DbManager db, TSp master, TStock detail)
			where TSp : ServicePoint
			where TStock : AccountStock;
	}
}
