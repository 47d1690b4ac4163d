/*
 * Counts the locker-type stock records owned by one organization. One overload runs the query on a
 * DbManager the caller supplies, and the other goes through Exec.
 */
using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Access.Base;
using BLToolkit.Data;
using BLToolkit.Data.Linq;

namespace Belvinix.Core.Data.Access
{
    public abstract class LockerAccessor : AccountStockAccessorBase<Locker, AccountStock, LockerAccessor>
    {
        /// <summary>
        /// возвращает количество ячеек на терминале
        /// </summary>
        public int GetLockersCount(DbManager db, SuperAccount organization)
        {
            // Owner is compared by Id rather than by object, and only rows whose StockType is
            // Locker are counted, so other stock types of the same owner are left out.
            return CreateTable(db)
                .Count(_ => _.Owner.Id == organization.Id && _.StockType == StockName.Locker);
        }

        /// <summary>
        /// возвращает количество ячеек на терминале
        /// </summary>
        public int GetLockersCount(SuperAccount organization)
        {
            // Hands the overload above and the organization to Exec, which supplies the DbManager
            // and returns that overload's count.
            return this.Exec(GetLockersCount, organization);
        }
    }
}
