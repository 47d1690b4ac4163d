/*
 * Persists ResourceCount objects together with their tags through one static AccountTagAccessor
 * shared by all instances. Insert writes the base row before the tags, while update and delete
 * process the tags before the base call. On upload, each ResourceCount has its tag list replaced
 * from the database and pointed back at its owner. SelectLookup returns only Resource3-type counts
 * that have a LookupInterface row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Aspects;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection.Extension;

namespace Belvinix.Core.Data.Access
{
	public abstract class ResourceCountAccessor : AccountStockAccessorBase<ResourceCount, AccountStock, ResourceCountAccessor>
	{
	    /// <summary>
	    /// Created once for the type and used by every instance; each call passes the caller's
	    /// DbManager, so tag work shares that connection.
	    /// </summary>
	    private static readonly AccountTagAccessor Ata = StockDataAccess<AccountTag, AccountTagAccessor>.CreateInstance();

	    protected override int InsertInternal(DbManager db, ResourceCount newObj)
        {
            // Tags are processed only after the base insert returns, and the base result is
            // returned rather than anything from tag processing.
            var res = base.InsertInternal(db, newObj);
            Ata.ProcessInsert(db, newObj.Tags);
            return res;
        }

        protected override int UpdateInternal(DbManager db, ResourceCount obj)
        {
            Ata.ProcessUpdate(db, obj.Tags);
            return base.UpdateInternal(db, obj);
        }

        protected override int DeleteInternal(DbManager db, ResourceCount obj)
        {
            // Tags are removed by passing the owning object, before the base delete removes the
            // ResourceCount row itself.
            Ata.ProcessDelete(db, obj);
            return base.DeleteInternal(db, obj);
        }

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            LoadTags(db, obj);
            base.DoUploadInternal(db, obj);
        }

        protected override void DoUploadInternal(DbManager db, IList list, Type type)
        {
            // Tags are loaded onto every item before the base upload handles the list.
            foreach (var item in list)
                LoadTags(db, item);
            base.DoUploadInternal(db, list, type);
        }

        private static void LoadTags(DbManager db, object obj)
        {
            // Objects of other types are skipped, so mixed lists pass through untouched.
            var resourceCount = obj as ResourceCount;
            if (resourceCount == null)  
                return;
            // Clearing first means tags already in memory are dropped and replaced by the stored
            // ones for this owner.
            resourceCount.Tags.Clear();
            resourceCount.Tags.AddRange(Ata.GetByOwner(db, resourceCount).ToList(), false);
            resourceCount.Tags.ForEach(t => t.Owner = (Stock)obj);
            // Accepting changes leaves the freshly loaded tags unmodified; this step is skipped
            // while IsInMapping is set.
            if (!resourceCount.IsInMapping)
                resourceCount.AcceptChanges();
        }

        #region Overrides of DataAccessor<ResourceCount,ResourceCountAccessor>

        public override IList SelectLookup(DbManager db)
        {
            var table = db.GetTable<ResourceCount>();
            var liTable = db.GetTable<LookupInterface>();
            // Inner join: a ResourceCount with no LookupInterface row is left out, and one with
            // several matching rows appears once per row.
            var list = (from rc in table 
                        join li in liTable on rc.Id equals li.Stock.Id
                        where rc.StockType == StockName.Resource3
                        select rc).ToList();
            // Extensions and then tags, through DoUpload, are filled in before the list is
            // returned.
            SelectExtensions(db, list);
            DoUpload(db, list, typeof(ResourceCount));
            return list;
            
        }

        #endregion
	}
}
