/*
 * Exposes a date-range Select for insurance data that runs the DbManager overload of Select
 * through the base accessor's Exec.
 */
using System;
using System.Collections.Generic;
using Belvinix.Common.Export;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Insurance;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
    public abstract partial class InsuranceAccessor : AccountStockAccessorBase<Insurance, AccountStock, InsuranceAccessor>
    {
        public List<InsuranceData> Select(
            DateTime from,
            DateTime to
            )
        {
            // Passes the range as lambda arguments, so Exec supplies the DbManager.
            return this.Exec(
                (db, from_, to_) => Select(db, from_, to_),
                from,
                to);
        }
    }
}
