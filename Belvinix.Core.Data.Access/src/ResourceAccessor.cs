/*
 * Resource accessors keep each resource's tags in step with its row through a static
 * AccountTagAccessor. Inserts write the resource before its tags, while updates and deletes handle
 * the tags first. Every upload, single or list, reloads the tags from the store afterwards.
 */
using System.Collections;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Tariffs;
using System;

namespace Belvinix.Core.Data.Access
{
    public abstract class ResourceAccessorT<RT, RTP, DA> : CategoryAccessorBase<RT, RTP, DA> where RT : RTP where RTP : ResourceBase where DA : ResourceAccessorT<RT, RTP, DA>
    {
        /// <summary>
        /// As a static field in a generic class, one instance exists per closed accessor type and
        /// is shared by all instances of that type.
        /// </summary>
        private static AccountTagAccessor _ata = StockDataAccess<AccountTag, AccountTagAccessor>.CreateInstance();

        protected override int InsertInternal(DbManager db, RT newObj)
        {
            var res = base.InsertInternal(db, newObj);
            _ata.ProcessInsert(db, newObj.Tags);
            return res;
        }

        protected override int UpdateInternal(DbManager db, RT obj)
        {
            _ata.ProcessUpdate(db, obj.Tags);
            return base.UpdateInternal(db, obj);
        }

        protected override int DeleteInternal(DbManager db, RT obj)
        {
            // The resource's tags are processed for deletion before the resource row itself is
            // deleted.
            _ata.ProcessDelete(db, obj);
            return base.DeleteInternal(db, obj);
        }

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            base.DoUploadInternal(db, obj);
            LoadTags(db, obj);
        }

        protected override void DoUploadInternal(DbManager db, IList list, Type type)
        {
            base.DoUploadInternal(db, list, type);
            // Tags are reloaded for each object after the whole list has been uploaded by the
            // base.
            foreach (var obj in list)
            {
                LoadTags(db, obj);
            }
        }

        /// <summary>
        /// Objects that are not a Resource are skipped. For a resource, the tag list is replaced
        /// with the stored tags and each tag's Owner points back at it. Changes are then accepted
        /// so the load does not read as an edit, unless IsInMapping is set.
        /// </summary>
        private static void LoadTags(DbManager db, object obj)
        {
            var r = obj as Resource;
            if (r == null)
                return;
            r.Tags.Clear();
            r.Tags.AddRange(_ata.GetByOwner(db, r).ToList(), false);
            r.Tags.ForEach(t => t.Owner = (Stock) obj);
            if (!r.IsInMapping)
                r.AcceptChanges();
        }
    }

    /// <summary>
    /// Closes the generic base for plain resources, with ResourceBase as the parent type.
    /// </summary>
    public abstract class ResourceAccessor : ResourceAccessorT<Resource, ResourceBase, ResourceAccessor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceAccessor" /> class.
        /// </summary>
        protected ResourceAccessor()
        {
        }
    }

    /// <summary>
    /// Класс LockerTypeAccessor.
    /// </summary>
    public abstract class LockerTypeAccessor : ResourceAccessorT<LockerType, Resource, LockerTypeAccessor>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockerTypeAccessor" /> class.
        /// </summary>
        protected LockerTypeAccessor()
        {
        }
    }
}
