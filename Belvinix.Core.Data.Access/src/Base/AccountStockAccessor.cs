/*
 * Uploads AccountStock rows through the shared base accessor. Before an upload, any ICategory
 * items are matched against all Category rows read with the same DbManager. SelectByKeys returns
 * the account stocks whose Id is in a given set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
    public abstract class AccountStockAccessor :
        AccountStockAccessorBase<AccountStock, AccountStock, AccountStockAccessor>
    {
        /// <summary>
        /// A single static instance shared by every accessor object, used only to read all
        /// categories during uploads.
        /// </summary>
        private static readonly CategoryAccessor _categoryAccessor =
            CategoryAccessor.CreateInstance();

        protected AccountStockAccessor()
        {
        }

        /// <summary>
        /// Categories are handled before the base upload, so the items are matched to Category rows
        /// before they are written.
        /// </summary>
        protected override void DoUploadInternal(DbManager db, IList list, System.Type type)
        {
            UploadCategories(db, list);
            base.DoUploadInternal(db, list, type);
        }

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            // A single object goes through category matching only when it is an ICategory, wrapped
            // in a one-item array.
            if (obj is ICategory)
                UploadCategories(db, new[] { obj as ICategory });
            base.DoUploadInternal(db, obj);
        }
        
        /// <summary>
        /// Passes the ICategory items and every selected Category row to
        /// RelationsHelper.MapResultSets under the db's mapping schema.
        /// </summary>
        protected static void UploadCategories(DbManager db, IList list)
        {
            var cats = GetList<ICategory>(list);
            var list1 = _categoryAccessor.SelectAll(db);
            RelationsHelper.MapResultSets(db.MappingSchema, typeof (ICategory), cats, typeof (Category), list1);
        }

        public List<AccountStock> SelectByKeys(DbManager db, params int[] ids)
        {
            // ids.Contains becomes a filter on Id inside the database query, so only the listed
            // stocks are read.
            return db.GetTable<AccountStock>().Where(_ => ids.Contains(_.Id)).ToList();
        }
    }
}
