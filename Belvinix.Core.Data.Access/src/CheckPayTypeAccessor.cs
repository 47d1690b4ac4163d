/*
 * Gives the pay-type accessor its own insert, which writes the row, keeps the identity value the
 * database generated and reports one affected row.
 */
using System;
using BLToolkit.Aspects;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Data.Linq;

using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Pos;

namespace Belvinix.Core.Data.Access
{
    public abstract class CheckPayTypeAccessor : DataAccess<CheckPayType, CheckPayTypeAccessor>
    {
        public override int Insert(DbManager db, CheckPayType newObj)
        {
            // InsertWithIdentity returns the generated key as an object, so it is converted to int
            // and put on the entity for the caller. The result is 1 whatever the provider reports.
            newObj.CheckPayTypeId = BLToolkit.Common.Convert.ToInt32(db.InsertWithIdentity(newObj));
            return 1;
        }
    }
}
