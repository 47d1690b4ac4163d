/*
 * Lists the distinct owners of insurances that overlap a period, with their personal names when
 * they exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Export;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Insurance;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access
{
    public abstract partial class InsuranceAccessor
    {
        /// <summary>
        /// Застрахованные клиенты: владельцы страховок, действующих в периоде [from, to), с их именами.
        /// </summary>
        public List<InsuranceData> Select(DbManager db, DateTime from, DateTime to)
        {
            return (from i in db.GetTable<Insurance>()
                    join sa in db.GetTable<SuperAccount>() on i.Owner.Id equals sa.Id
                    from pi in db.GetTable<PersonalInfo>().Where(p => p.Id == sa.PersonalInfoId).DefaultIfEmpty()
                    where i.Start < to && i.End >= @from
                    select new InsuranceData
                    {
                        ClientId = sa.Id,
                        IsStuff = sa.IsStuff,
                        FirstName = pi.FirstName,
                        LastName = pi.LastName
                    }).Distinct().ToList();
        }
    }
}
