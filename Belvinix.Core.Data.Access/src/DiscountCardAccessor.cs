/*
 * Lists only stock entries whose DiscountCard flag is set, and fills each one through
 * SuperAccountAccessor.SaFullLoad.
 */
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Misc;
using BLToolkit.DataAccess;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access
{
   public abstract class DiscountCardAccessor : StockDataAccess<DiscountCard, DiscountCardAccessor>
   {
      public override List<DiscountCard> SelectAll(DbManager db)
      {
         var result = (from c in db.GetTable<DiscountCard>()
                       where c.DiscountCard
                       select c).ToList();
         
         foreach (DiscountCard dc in result)
         {
            // Issues one full load per card, so the work grows with the number of cards.
            SuperAccountAccessor.SaFullLoad(db, dc);
         }
         return result;
      }


   }
}
