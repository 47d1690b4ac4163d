/*
 * Stores AccountTag rows that belong to a stock owner and links each row to its Tag. Reads fetch
 * the rows, then load every Tag and let RelationsHelper match them in. Inserts go through a query
 * that leaves Id out of the column list. The Process methods apply changes to an owner's tag list
 * on one DbManager.
 */
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Access
{
    public abstract class AccountTagAccessor : StockDataAccess<AccountTag, AccountTagAccessor>
    {
        /// <summary>
        /// Insert query used in place of the base insert; see HackAutoInc below.
        /// </summary>
        private static HackAutoInc _autoInc = new HackAutoInc();
        private static TagAccessor _ta = TagAccessor.CreateInstance();
        
        public override int Insert(DbManager db, AccountTag newObj)
        {
            var res = _autoInc.Insert(db, newObj);
            // Clearing the dirty state stops ProcessUpdate's final loop from updating a tag it has
            // just inserted.
            newObj.AcceptChanges();
            return res;
        }

        public override List<AccountTag> SelectAll(DbManager db)
        {
            var tags = base.SelectAll(db);
            // Loads all tags, not only the referenced ones, so MapResultSets can fill each
            // AccountTag's Tag relation.
            var tagsa = _ta.SelectAll(db);
            RelationsHelper.MapResultSets(db.MappingSchema, typeof(AccountTag), tags, typeof(Tag), tagsa);
            return tags;
        }
        
        public override AccountTag SelectByKey(DbManager db, int id)
        {
            var tag = base.SelectByKey(db, id);
            if (tag != null)
            {
                // Replaces the key-only Tag with the full record; tag.Tag must be non-null at this
                // point.
                tag.Tag = _ta.SelectByKey(db, tag.Tag.Id);
                tag.AcceptChanges();
            }
            return tag;
        }

        internal IEnumerable<AccountTag> GetByOwner(DbManager db, Stock owner)
        {
            var tags =
                db.GetTable<AccountTag>()
                    .Where(t => t.Owner.Id == owner.Id)
                    .ToList();
            var tagsa = _ta.SelectAll(db);
            RelationsHelper.MapResultSets(db.MappingSchema, typeof(AccountTag), tags, typeof(Tag), tagsa);
            return tags;
        }

        internal IEnumerable<AccountTag> GetByOwner(Stock owner)
        {
            // Exec supplies the DbManager and calls the overload above.
            return this.Exec(GetByOwner, owner);
        }

        internal void ProcessInsert(DbManager db, StockList<AccountTag> tags)
        {
            foreach (AccountTag tag in tags)
            {
                Insert(db, tag);
            }
        }

        internal void ProcessUpdate(DbManager db, StockList<AccountTag> tags)
        {
            // A clean list has no deletions, additions or edits, so the database is left
            // untouched.
            if (!tags.IsDirty)
                return;
            // Deletions run before inserts, and the closing loop updates only items that are still
            // dirty.
            foreach (object c in tags.DelItems)
                Delete(db, (AccountTag)c);
            foreach (object c in tags.NewItems)
                Insert(db, (AccountTag)c);
            foreach (AccountTag tag in tags)
            {
                if (tag.IsDirty)
                    Update(db, tag);
            }
        }

        internal void ProcessDelete(DbManager db, Stock owner)
        {
            int ownerId = owner.Id;
            // Removes all of the owner's tags in one statement without loading them.
            db.GetTable<AccountTag>().Where(tag => tag.Owner.Id == ownerId).Delete();
        }

        /// <summary>
        /// Drops the Id member from the insert field list so the database assigns it. For example,
        /// a list of Id plus two other members becomes just those two.
        /// </summary>
        private class HackAutoInc : AutoIncrQuery<AccountTag>
        {
            protected override MemberMapper[] GetFieldList(ObjectMapper om)
            {
                var fl = base.GetFieldList(om);
                var rl = new List<MemberMapper>();
                for (int i = 0; i < fl.Length; i++)
                {
                    if (fl[i].MemberName == "Id")
                        continue;
                    rl.Add(fl[i]);
                }
                return rl.ToArray();
            }
        }
    }
}
