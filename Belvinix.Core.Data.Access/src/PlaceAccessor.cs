/*
 * Loads, saves and deletes Place rows that form a parent/child tree, using BLToolkit's DbManager.
 * Each overload without a DbManager passes its argument to the DbManager overload through Exec.
 * The DbManager overloads do the work, so a caller can chain several of them on one connection.
 * Trees are built in memory from flat result sets by matching each ParentId to a loaded Id, and
 * AcceptChanges runs after the links are wired. A subtree is inserted by recursing over Childs
 * inside InternalTransaction, and deleted with one recursive SQL statement.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.PlaceBooking;

#endregion

namespace Belvinix.Core.Data.Access
{
    public abstract class PlaceAccessor : StockDataAccess<Place, PlaceAccessor>
    {
        public Place SelectByKeyWithDirectChilds(int id)
        {
            return this.Exec((db, intValue) => this.SelectByKeyWithDirectChilds(db, intValue), id);
        }

        public Place SelectByKeyWithDirectChilds(DbManager db, int id)
        {
            if (db == null) {
                throw new ArgumentNullException("db");
            }
            
            // Returns null when no row has this id; the children come from a second query in
            // GetDirectChilds.
            var place = db.GetTable<Place>().FirstOrDefault(_ => _.Id == id);
            if (place == null)
            {
                return null;
            }

            // The child list is filled and then both the place and its Childs collection get
            // AcceptChanges, so the freshly wired links start with cleared change state.
            place.Childs.AddRange(this.GetDirectChilds(db, place));
            place.AcceptChanges();
            place.Childs.AcceptChanges();

            return place;
        }

        public Place SelectByKeyWithAllChilds(int id)
        {
            return this.Exec((db, intValue) => this.SelectByKeyWithAllChilds(db, intValue), id);
        }

        public Place SelectByKeyWithAllChilds(DbManager db, int id)
        {
            List<Place> places;
            return this.SelectByKeyWithAllChilds(db, id, out places);
        }

        public Place SelectByKeyWithAllChilds(DbManager db, int id, out List<Place> places)
        {
            if (db == null) {
                throw new ArgumentNullException("db");
            }
            
            Place result = null;
            Place parent = null;

            // Sorting by Depth first means a node's parent is handled earlier in the loop and is
            // already in keyValuePairs. For root 5 (depth 0), child 7 (depth 1, parent 5) and
            // grandchild 9 (depth 2, parent 7), 7 finds 5 and 9 finds 7.
            places = new SqlQueryEx().SelectTreeByRoot<Place>(db, id)
                .OrderBy(a => a.Depth)
                .ThenBy(a => a.ParentId)
                .ToList();

            Dictionary<int, Place> keyValuePairs = new Dictionary<int, Place>();
            foreach (var place in places)
            {
                var parentId = place.ParentId;
                // TryGetValue sets parent to null when the id is not yet in the dictionary; when
                // parentId is 0 or negative the lookup is skipped.
                if (parentId > 0)
                    keyValuePairs.TryGetValue(parentId, out parent);

                // The root is recognised by its Id rather than by ParentId, so it is never
                // attached to a parent of its own.
                if (place.Id == id) 
                    result = place;
                else if (parent != null)
                    parent.AddChild(place);
                else
                    places.SingleOrDefault(a => a.Id == parentId).AddChild(place);

                // Every place is registered after it is processed, so later, deeper rows can find
                // it as a parent.
                keyValuePairs.Add(place.Id, place);
            }

            // FullLoaded marks a root whose whole subtree was loaded, as opposed to the Loaded
            // state set by SelectByKey.
            if (result != null) 
                result.LoadState = StockLoadState.FullLoaded;

            return result;
        }

        public Place SelectByKeyWithAllChildsAndTypes(int rootPlaceId)
        {
            return this.Exec((db, intValue) => this.SelectByKeyWithAllChildsAndTypes(db, intValue), rootPlaceId);
        }

        public Place SelectByKeyWithAllChildsAndTypes(DbManager db, int rootPlaceId)
        {
            List<Place> places;
            var res = this.SelectByKeyWithAllChilds(db, rootPlaceId, out places);
            // All place types are loaded once, whatever the tree's size.
            var placeTypes = PlaceTypeAccessor.CreateInstance().SelectAll(db);
            // The whole flat list is passed rather than only the root, so every node in the tree
            // is matched to its PlaceType.
            RelationsHelper.MapResultSets(db.MappingSchema, new object[] { typeof(Place), places, typeof(PlaceType), placeTypes });

            return res;
        }

        /// <summary>
        /// Выбирает всех родителей круга из дерева до корня вверх включительно. Результат выдается в виде дерева с добавлением родительских
        /// связей для всех позиций до корня, корень позиции с запрошенным ИД включительно
        /// </summary>
        public Place SelectByKeyWithParentsToRoot(int id)
        {
            return this.Exec((db, intValue) => this.SelectByKeyWithParentsToRoot(db, intValue), id);
        }

        public Place SelectByKeyWithParentsToRoot(DbManager db, int id)
        {
            if (db == null) {
                throw new ArgumentNullException("db");
            }
            
            // Ids become dictionary keys, so a duplicate Id here would make ToDictionary throw.
            var places = new SqlQueryEx().SelectLeafByNode<Place>(id)
                    .ToDictionary(a => a.Id);
            if (places.Count == 0) {
                return null;
            }
            
            // Only upward Parent links are set; Childs is left untouched, so the result is walked
            // from the requested node towards the root.
            foreach (var place in places.Values)
            {
                Place parent;
                if (places.TryGetValue(place.ParentId, out parent)) {
                    place.Parent = parent;
                }
            }

            // The indexer throws if the requested id is absent while other rows were returned.
            return places[id];
        }

        private List<Place> GetDirectChilds(DbManager db, Place place)
        {
            if (db == null) {
                throw new ArgumentNullException("db");
            }

            // One query by ParentId; each child's Parent is set to the passed instance, not a
            // reloaded copy.
            var returnList = db.GetTable<Place>().Where(p => p.ParentId == place.Id).ToList();
            returnList.ForEach(a => a.Parent = place);
            return returnList;
        }

        public override List<Place> SelectAll(DbManager db)
        {
            // Applied to each joined row. Because the join is a left join, t is null for a place
            // without a matching type, and PlaceType then becomes null.
            Func<Place, PlaceType, Place> bind = (p, t) =>
            {
                if (p != null)
                {
                    p.PlaceType = t;
                    p.AcceptChanges();
                }
                return p;
            };

            // The group join followed by DefaultIfEmpty is the LINQ form of a left outer join, so
            // places without a type are still returned.
            return (from place in db.GetTable<Place>()
                    join type in db.GetTable<PlaceType>()
                        on place.PlaceType.Id equals type.Id into g
                    from type in g.DefaultIfEmpty()
                    select bind(place, type)).ToList();
        }

        public List<Place> SelectAllForActivity(DbManager db, int activityId)
        {
            // Distinct keeps one entry per place even if several schedules of the activity use it.
            return (from schedule in db.GetTable<ActivitySchedule>()
                    where schedule.Activity.Id == activityId
                    select schedule.Place).Distinct().ToList();
        }

        public override Place SelectByKey(DbManager db, int id)
        {
            // AsEnumerable moves the PlaceType assignment into memory after the joined row is
            // read; only the first match is kept.
            var queryResult = (from p in db.GetTable<Place>()
                               join t in db.GetTable<PlaceType>()
                                   on p.PlaceType.Id equals t.Id into g
                               from t in g.DefaultIfEmpty()
                               where p.Id == id
                               select new { p, t }).AsEnumerable().Select(a =>
                                {
                                    var place = a.p;
                                    place.PlaceType = a.t;
                                    return place;
                                }).FirstOrDefault();
            if (queryResult != null)
                queryResult.LoadState = StockLoadState.Loaded;

            return queryResult;
        }

        /// <summary>
        /// Выборка по ИД
        /// </summary>
        public Place SelectByKey(int id)
        {
            return this.Exec((db, intValue) => this.SelectByKey(db, intValue), id);
        }

        /// <summary>
        ///     Gets all places.
        /// </summary>
        /// <param name="activityScheduleId">The activity schedule id.</param>
        public List<Place> GetAllPlaces(int activityScheduleId)
        {
            return this.Exec((db, intValue) => this.GetAllPlaces(db, intValue), activityScheduleId);
        }

        /// <summary>
        ///     Gets all places.
        /// </summary>
        /// <param name="db">The db.</param>
        /// <param name="activityScheduleId">The activity schedule id.</param>
        /// <exception cref="System.ArgumentException">activityScheduleId == 0</exception>
        public List<Place> GetAllPlaces(DbManager db, int activityScheduleId)
        {
            // Only 0 is rejected; negative ids pass through and simply match no schedule.
            if (activityScheduleId == 0)
                throw new ArgumentException("activityScheduleId == 0");

            var _places = new List<Place>();
            // Loads every place with its parent in one self-join, so the whole tree is available
            // before the scheduled place is picked.
            var placesQuery = from p in db.GetTable<Place>()
                              join parent in db.GetTable<Place>()
                                 on p.ParentId equals parent.Id into g
                              from parent in g.DefaultIfEmpty()
                              select new { p1 = p, parent = parent };

            var places = placesQuery
                         .ToList()
                         .Select(a =>
                                 {
                                     var p = a.p1;
                                     var parent = a.parent;
                                     p.Parent = parent;
                                     return p;
                                 })
                         .ToList();

            // build tree and get roots
            BuildTreeAndGetRoots(places);

            // SingleOrDefault gives null when no schedule has this id and throws if more than one
            // matches.
            var sched = (from s in db.GetTable<ActivitySchedule>()
                        where s.Id == activityScheduleId
                        select new { s, placeId = s.Place.Id }).SingleOrDefault();

            if (sched != null)
            {
                // The list holds at most one place: the schedule's place, with its loaded parent
                // and child links.
                var place = places.SingleOrDefault(a => a.Id == sched.placeId);
                _places.Add(place);
            }
            return _places;
        }

        private static IEnumerable<Place> BuildTreeAndGetRoots(List<Place> actualObjects)
        {
            var lookup = new Dictionary<int, Place>();
            // Add throws if two places share an Id.
            actualObjects.ForEach(x => lookup.Add(x.Id, x));
            foreach (var item in lookup.Values)
            {
                Place parent;
                // A place whose ParentId matches no loaded Id stays a root, e.g. ParentId 0 when
                // no place has Id 0.
                if (lookup.TryGetValue(item.ParentId, out parent))
                {
                    item.Parent = parent;
                    parent.Childs.Add(item);
                }
            }
            foreach (var place in actualObjects)
            {
                place.Childs.AcceptChanges();
            }
            // The query is lazy and selects places whose Parent is still null.
            return lookup.Values.Where(x => x.Parent == null);
        }

        public override int Insert(DbManager db, Place newObj)
        {
            var res = this.InsertIndentity(db, newObj);
            // AcceptChanges clears the change state once the row is written.
            newObj.AcceptChanges();
            return res;
        }

        public int InsertWithChilds(Place newObj)
        {
            return this.Exec((db, place) => this.InsertWithChilds(db, place), newObj);
        }

        public int InsertWithChilds(DbManager db, Place newObj)
        {
            // Recursive calls reuse the same db, so the whole subtree is inserted within the
            // transaction InternalTransaction sets up.
            return this.InternalTransaction(db, () =>
            {
                this.InsertIndentity(db, newObj);
                // Each child takes newObj.Id as read right after this insert as its ParentId, so
                // the parent must be inserted before its children.
                var parentId = newObj.Id;
                foreach (Place child in newObj.Childs)
                {
                    child.ParentId = parentId;
                    this.InsertWithChilds(db, child);
                }
                newObj.AcceptChanges();
                // Returns 1 whatever the number of rows inserted.
                return 1;
            });
        }

        public override int Update(DbManager db, Place obj)
        {
            return base.Update(db, obj);
        }

        /// <summary>
        /// Удаляет место погранперехода со всеми дочерними элементами
        /// При наличии дочерних элементов у удаляемого места сначала удаяются все дочерние элементы
        /// </summary>
        /// <param name="rootId">id удлаемого места</param>
        public int DeleteWithAllChilds(int rootId)
        {
            return this.Exec((db, place) => this.DeleteWithAllChilds(db, place), rootId);
        }

        public int DeleteWithAllChilds(DbManager db, int rootPlaceId)
        {
            // The recursive CTE collects the root id and every descendant id by repeatedly joining
            // on parentid, and one delete removes them all. The leading semicolon ends any
            // previous statement, which T-SQL requires before WITH.
            var commandText =
                ";with cte as ( select p.placeid " + 
                "from dbo.place p where placeid = @rootPlaceId" + 
                " union all select p.placeid from dbo.place p " + 
                "inner join cte ct on p.parentid = ct.placeid)" + 
                "   delete from dbo.place where placeid in (select cte.placeid from cte ) ";

            // The root id is sent as a parameter; ExecuteNonQuery returns the number of rows
            // deleted.
            return db.SetCommand(commandText, db.Parameter("@rootPlaceId", rootPlaceId)).ExecuteNonQuery();
        }
    }
}
