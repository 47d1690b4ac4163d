/*
 * Adds tag loading to category accessors whose objects carry an ITag. For a single object, the
 * base upload runs first, then a committed Tag is replaced by the row loaded by its Id. For a
 * list, every Tag row is read and handed to RelationsHelper.MapResultSets together with the
 * objects. The public UploadTags methods lead into these two paths.
 */
namespace Belvinix.Core.Data.Access.Base {
    using System.Collections;
    using System.Collections.Generic;

    using BLToolkit.Data;
    using BLToolkit.EditableObjects;

    using Belvinix.Common.Misc.DataAccess.Base;
    using Belvinix.Core.Data.Model.Accounting;
    using Belvinix.Core.Data.Model.Base;

    public abstract class TaggedCategoryAccessorBase<T, P, TA>
                : CategoryAccessorBase<T, P, TA>
                where T : P
                where P : Category, ITag
                where TA : TaggedCategoryAccessorBase<T, P, TA> {

        /// <summary>
        /// Shares the cached TagAccessor from StockDataAccess.CreateInstance; as a static field of
        /// a generic class it exists once per closed type.
        /// </summary>
        private static TagAccessor _tagAccesor =
            StockDataAccess<Tag, TagAccessor>.CreateInstance();

        public void UploadTags(DbManager db, T obj) {
            DoUploadInternal(db, obj);
        }

        /// <summary>
        /// Загружает список тегов в неполностью загруженные объекты.
        /// </summary>
        /// <param name="db">Текущая сессия.</param>
        /// <param name="list">Неполностью загруженных объекты.</param>
        public void UploadTags(DbManager db, IList list) {
            DoUploadInternal(db, GetList(typeof(T), list), typeof(T));
        }

        protected override void DoUploadInternal(DbManager db, object obj) {

            base.DoUploadInternal(db, obj);
            ITag tagDepObj = (ITag)obj;
            // An uncommitted Tag is left in place and not reloaded.
            if (tagDepObj.Tag.IsNotCommitted) {
                return;
            }

            tagDepObj.Tag = _tagAccesor.SelectByKey(db, tagDepObj.Tag.Id);
            var ee = (EditableObject)tagDepObj;
            // AcceptChanges runs only when the object is not in mapping, so replacing the tag
            // outside mapping does not leave it as a pending edit.
            if (!ee.IsInMapping) {
                ee.AcceptChanges();
            }
        }

        protected override void DoUploadInternal(DbManager db, IList list, System.Type type)
        {
            base.DoUploadInternal(db, list, type);
            IList tags = list;

            // Each list upload reads the full Tag table whatever the list size, and the objects
            // are linked under the given type rather than typeof(T).
            List<Tag> tag = _tagAccesor.SelectAll(db);

            RelationsHelper.MapResultSets(
                db.MappingSchema, new object[] { type, tags, typeof(Tag), tag });
        }
    }
}
