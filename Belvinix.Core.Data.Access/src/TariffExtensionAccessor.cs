/*
 * Loads every tariff extension in one query and returns them as a tree. Records without a parent
 * become roots and the rest become children. MapSelf links each child into its root's Extensions
 * collection using BLToolkit result-set mapping, matching the child's ParentTariffExtensionId to
 * the root's TariffExtensionId.
 */
namespace Belvinix.Core.Data.Access
{
   using System.Collections.Generic;
   using System.Linq;

   using BLToolkit.Aspects;
   using BLToolkit.Data;
   using BLToolkit.DataAccess;
   using BLToolkit.Mapping;

   using Belvinix.Core.Data.Access.Base;
   using Belvinix.Core.Data.Model.Tariffs;

   public abstract class TariffExtensionAccessor : DataAccess<TariffExtensionBase, TariffExtensionAccessor>
   {
       public override List<TariffExtensionBase> SelectAll(DbManager db)
       {
           var list = db.GetTable<TariffExtensionBase>().ToList();

           var parents = new List<TariffExtensionBase>();  //Корневые 
           var childs = new List<TariffExtensionBase>();   //Дочерние

           foreach (var item in list)
           {
               if (item.Parent == null)
               {
                   parents.Add(item);
               }
               else
               {
                   childs.Add(item);
               }
           }

           MapSelf(db, parents, childs);

           // Only roots are returned, and children are reachable only through the roots'
           // Extensions collections, so a table with no root records yields an empty list.
           return parents;
       }

       /// <summary>
       /// Отображение рекурсивного отношения
       /// </summary>
       internal static void MapSelf(DbManager db, List<TariffExtensionBase> parents, List<TariffExtensionBase> childs)
       {
           var resultSet = new[] { 
				new MapResultSet(typeof(TariffExtensionBase), parents), 
				new MapResultSet(typeof(TariffExtensionBase), childs) 
			};

           resultSet[0].AddRelation(resultSet[1], "ParentTariffExtensionId", "TariffExtensionId", "Extensions");

           db
               .MappingSchema
               .MapResultSets(resultSet);
       }
}
}
