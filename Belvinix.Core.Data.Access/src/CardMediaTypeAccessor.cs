/*
 * Reads and writes card media types on top of the inherited category accessor. Selects are cached,
 * and inserts and updates clear that cache so later selects see the change. SelectFirstForGenerate
 * without arguments obtains a DbManager through Exec and runs the cached overload.
 */
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using CardMediaType = Belvinix.Core.Data.Model.Accounting.CardMediaType;
namespace Belvinix.Core.Data.Access
{
    
    public abstract class CardMediaTypeAccessor : CategoryAccessorBase<CardMediaType, Category, CardMediaTypeAccessor>
    {
        
        public CardMediaType SelectFirstForGenerate()
        {
            return this.Exec(SelectFirstForGenerate);
        }
        
        [Cache]
        public CardMediaType SelectFirstForGenerate(DbManager db)
        {
            // Ordering by Id picks the lowest matching row. With Generated rows of Id 7 and 3, the
            // one with Id 3 is returned. When no row has CodeEmit.Generated, FirstOrDefault yields
            // null.
            return (db.GetTable<CardMediaType>()).Where(type => type.CodeEmitType == Belvinix.Common.CodeEmit.Generated).OrderBy(type => type.Id).FirstOrDefault();
        }
        
        [Cache]
        public override List<CardMediaType> SelectAll(DbManager db)
        {
            return base.SelectAll(db);
        }
        
        [Cache]
        public override CardMediaType SelectByKey(DbManager db, int id)
        {
            return base.SelectByKey(db, id);
        }
        
        /// <summary>
        /// Clearing the cache here keeps the cached SelectAll and SelectByKey from returning rows
        /// from before the write.
        /// </summary>
        [ClearCache]
        public override int Insert(DbManager db, CardMediaType newObj)
        {
            return base.Insert(db, newObj);
        }
        
        [ClearCache]
        public override int Update(DbManager db, CardMediaType obj)
        {
            return base.Update(db, obj);
        }
    }
}
