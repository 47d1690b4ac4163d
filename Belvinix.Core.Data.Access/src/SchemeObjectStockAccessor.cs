/*
 * Loads a PlaceScheme subtree as linked SchemeObjectStock objects and inserts such trees
 * recursively. The lighter read gets a flat list and links it with BindChildsToParents. The fuller
 * read runs a recursive CTE with Place and PlaceType joined in. Its column list and row decoding
 * come from three EntityContext objects, each owning a contiguous range of result columns and
 * buffering one row before mapping it to an object. The overloads without a DbManager route
 * through the base class's Exec.
 */
using System;
using System.Data;
using System.Text;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Access.QueryObjects;
using System.ServiceModel;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.PlaceBooking;
using System.Collections.Generic;
using DataModel = Belvinix.Core.Data.Model.PlaceBooking.PlaceType;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Placeremains data access
	/// </summary>
    public abstract class SchemeObjectStockAccessor : Belvinix.Core.Data.Access.Base.StockDataAccess<SchemeObjectStock, SchemeObjectStockAccessor>
    {
        /// <summary>
        /// Returns the <see cref="SchemeObjectStock"/> object (and it childs)
        /// identified by the <see cref="id"/> value.
        /// </summary>
        public SchemeObjectStock SelectByKeyWithChilds(int id)
        {
            return this.Exec(SelectByKeyWithChilds, id);
        }

        /// <summary>
        /// Returns the <see cref="SchemeObjectStock"/> object (and it childs)
        /// identified by the <see cref="id"/> value.
        /// </summary>
        public SchemeObjectStock SelectByKeyWithChilds(DbManager db, int id)
        {
            // The flat list is linked in place. If it holds no row with this id, the result is
            // null.
            var res = new Belvinix.Common.Misc.DataAccess.Base.SqlQueryEx().SelectTreeByRoot<SchemeObjectStock>(db, id);
            return BindChildsToParents(id, res);
        }

        private static SchemeObjectStock BindChildsToParents(int id, List<SchemeObjectStock> stocks)
        {
            // Sorting puts rows with a null parent first (null counts as 0), then orders by Id.
            // Linking does not depend on this order: a child seen before its parent is still found
            // by the lookup below.
            var res = stocks.OrderBy(a => a.ParentPlaceSchemeId ?? 0).ThenBy(a => a.Id).ToList();

            //bind childs to parents
            SchemeObjectStock current = null;
            SchemeObjectStock root = null;
            foreach (var stock in res)
            {
                // The requested row becomes both the returned node and the target of the fast path
                // for direct children.
                if (stock.Id == id)
                {
                    current = stock;
                    root = stock;
                    continue;
                }

                var parentId = stock.ParentPlaceSchemeId;
                // Fast path: a direct child of the root is attached without searching the list.
                if (root != null && parentId != null && parentId.Value == root.Id)
                {
                    stock.Parent = root;
                    if (root.Childs == null)
                        root.Childs = new List<SchemeObjectStock>();

                    root.Childs.Add(stock);
                    continue;
                }

                // Searches the whole list for each row that is not a direct child of the root.
                // SingleOrDefault throws if two rows share an Id. A row whose parent is absent is
                // left unlinked.
                var currentParent = res.SingleOrDefault(a => parentId != null && a.Id == parentId.Value);
                if (currentParent != null)
                {
                    stock.Parent = currentParent;

                    if (currentParent.Childs == null)
                        currentParent.Childs = new List<SchemeObjectStock>();

                    currentParent.Childs.Add(stock);
                }
            }
            // Null when no row matches id.
            return current;
        }

        public SchemeObjectStock SelectByKeyWithChildsAndPlaces(int rootPlaceSchemeId)
        {
            return this.Exec(SelectByKeyWithChildsAndPlaces, rootPlaceSchemeId);
        }

        public SchemeObjectStock SelectByKeyWithChildsAndPlaces(DbManager db, int rootPlaceSchemeId)
        {
            // Slot order must match the order of the field lists in the SELECT: stock, then place,
            // then place type.
            var contexts = new EntityContext[3];
            // A place is attached only when both the stock and the place exist. A place type is
            // attached only to an existing place.
            Action<SchemeObjectStock, Place, PlaceType> bIndActions = (ss1, pp1, pt1) => {
                    if(ss1 != null && pp1 != null){
                        ss1.Place = pp1;
                        if (pt1 != null)
                            pp1.PlaceType = pt1; 
                    }
                };
            var stockContext = new EntityContext("cte", db, typeof(SchemeObjectStock));
            stockContext.FromIndex = 0;
            var stockFields = stockContext.FieldsString;
            contexts[0] = stockContext;
            var placeContext = new EntityContext("pl", db, typeof(Place));
            // Ranges are laid end to end. For example, with 5 stock fields and 4 place fields, the
            // stock owns columns 0–4, the place 5–8, and the place type starts at 9.
            placeContext.FromIndex = stockContext.ToIndex + 1;
            var placeFields = placeContext.FieldsString;
            contexts[1] = placeContext;
            var placeTypeContext = new EntityContext("pt", db, typeof(PlaceType));
            placeTypeContext.FromIndex = placeContext.ToIndex + 1;
            var placeTypeFields = placeTypeContext.FieldsString;
            contexts[2] = placeTypeContext;

            // The anchor selects the root row, and the recursive member adds every row whose
            // parent is already in cte, giving the whole subtree. The left joins keep stocks that
            // have no place or place type, with those columns null.
            var sql = @"declare @rootPlaceSchemeId int " + Environment.NewLine +
			  @"set @rootPlaceSchemeId = " + rootPlaceSchemeId + @"; 			  " + Environment.NewLine +
			 @" WITH cte AS
			(
				-- Anchor member
				SELECT e.* FROM dbo.PlaceScheme AS e WHERE e.PlaceSchemeId = @rootPlaceSchemeId
				UNION ALL
				-- Recursive member
				SELECT e.* FROM dbo.PlaceScheme AS e
				INNER JOIN cte AS ct
					ON e.ParentPlaceSchemeId = ct.PlaceSchemeId
			)			
			SELECT " + stockFields + ", " + placeFields + ", " + placeTypeFields +
			 " FROM cte left join dbo.Place pl on cte.PlaceId = pl.PlaceId left join dbo.PlaceType pt on pl.PlaceTypeId = pt.PlaceTypeId";

            DataTable temp = db.SetCommand(sql).ExecuteDataTable();
            var fieldCount = temp.Columns.Count;
            var rowsCount = temp.Rows.Count;
            List<SchemeObjectStock> resultStocks = new List<SchemeObjectStock>(rowsCount);
            for (var i = 0; i < rowsCount; i++)
            {
                var row = temp.Rows[i];
                // Each column is given to the context whose index range contains it. A column
                // outside every range is skipped.
                for (var j = 0; j < fieldCount; j++)
                {
                    EntityContext entity = null;
                    for (int k = 0; k < contexts.Length; k++)
                    {
                        EntityContext context = contexts[k];
                        if (j >= context.FromIndex && j <= context.ToIndex)
                        {
                            entity = context;
                            break;
                        }
                    }

                    if (entity == null)
                        continue;

                    var valFieldName = temp.Columns[j].ColumnName;
                    var currentValue = row[j];
                    // The alias such as "pl_PlaceId" is translated back to the mapped field name.
                    // Every field is overwritten on each row, so no value carries over from the
                    // previous row.
                    entity.SetFieldValue(valFieldName, currentValue);
                }

                    // A left join that found no place leaves all place columns DBNull, so pp1 (and
                    // likewise pt1) is null.
                    var ss1 = contexts[0].GetObject<SchemeObjectStock>();
                    var pp1 = contexts[1].GetObject<Place>();
                    var pt1 = contexts[2].GetObject<PlaceType>();

                    bIndActions(ss1, pp1, pt1);

                    resultStocks.Add(ss1);
                }

            SchemeObjectStock rootStock = null;
            if (resultStocks.Count > 0)
            {
                // Single throws unless exactly one loaded row has the root id.
                rootStock = resultStocks.Single(a => a.Id == rootPlaceSchemeId);
                // The return value is not needed because linking changes rootStock itself.
                BindChildsToParents(rootPlaceSchemeId, resultStocks);
            }

            // Null when the query returned no rows.
            return rootStock;
        }

        /// <summary>
		/// managing entities
		/// </summary>
        public override int Insert(DbManager db, SchemeObjectStock newObj)
	    {
	        var i = InsertIndentity(db, newObj);
	        newObj.AcceptChanges();
	        return i;
	    }

        /// <summary>
        /// Inserts the <paramref name="rootStock"/> and its childs
        /// </summary>
        /// <param name="rootStock">root stock</param>
        /// <returns>rows inserted</returns>
        public int InsertWithChilds(SchemeObjectStock rootStock)
        {
            return this.Exec(InsertWithChilds, rootStock);
        }

        /// <summary>
        /// Inserts the <paramref name="newObj"/> and its childs with the <paramref name="db"/>
        /// </summary>
        /// <param name="db">database access manager</param>
        /// <param name="newObj">root stock</param>
        /// <returns>rows inserted</returns>
        public int InsertWithChilds(DbManager db, SchemeObjectStock newObj)
        {
            // Runs inside the base class's InternalTransaction wrapper, with the same db used for
            // the whole tree.
            return this.InternalTransaction(db, () =>
                {
                    // The parent is inserted first so that its generated Id, read on the next
                    // line, can become each child's ParentPlaceSchemeId before the depth-first
                    // recursion.
                    InsertIndentity(db, newObj);
                    var id = newObj.Id;
                    if (newObj.Childs != null)
                        foreach (var sos in newObj.Childs)
                        {
                            sos.ParentPlaceSchemeId = id;                            
                            InsertWithChilds(db, sos);
                        }
                    newObj.AcceptChanges();
                    // Returns 1 however many descendants were written.
                    return 1;
                });
        }
	}

    /// <summary>
    /// Links one mapped type to a SQL table alias. It builds the aliased select list for that type
    /// and holds one row's values by field name until GetObject maps them.
    /// </summary>
    internal class EntityContext
    {

        #region privfields

        private readonly BLToolkit.Mapping.MappingSchema _mappingSchema;
        /// <summary>
        /// Keys are the mapper's field names. Values start as null, not DBNull, and hold the latest
        /// row's values.
        /// </summary>
        private Dictionary<object, object> _fieldsValues;
        /// <summary>
        /// Maps each column alias "alias_field" back to its field name.
        /// </summary>
        private Dictionary<string, string> _fieldsNameCorrespondency;
        #endregion

        #region constructor
        public EntityContext(string alias, DbManager db, Type type)
        {
            TableAlias = alias;
            _mappingSchema = db.MappingSchema;
            Type = type;
            FieldsString = GetFields(type, alias);
        }
        #endregion

        #region privmethods
        /// <summary>
        /// With alias "pt" and fields PlaceTypeId and Name, this builds "[pt].PlaceTypeId AS
        /// [pt_PlaceTypeId],", a newline, " [pt].Name AS [pt_Name] ". It also sets up both
        /// dictionaries, so it must run in the constructor before FieldCount or SetFieldValue is
        /// used. A repeated field name makes Add throw.
        /// </summary>
        private string GetFields(Type type, string tableAlias)
        {

            var objectFieldsNames = _mappingSchema.GetObjectMapper(type).FieldNames;
            var objectFieldsCount = objectFieldsNames.Length;
            // 16 characters per field is only the starting capacity. The builder grows past it.
            var fieldBuilder = new StringBuilder(objectFieldsCount * 16);
            _fieldsValues = new Dictionary<object, object>(objectFieldsCount);
            _fieldsNameCorrespondency = new Dictionary<string, string>(objectFieldsCount);
            for (var i = 0; i < objectFieldsCount; i++)
            {
                fieldBuilder.Append('[');
                fieldBuilder.Append(tableAlias);
                fieldBuilder.Append("].");
                fieldBuilder.Append(objectFieldsNames[i]);
                _fieldsValues.Add(objectFieldsNames[i], null);
                fieldBuilder.Append(" AS [");

                var transAlias = tableAlias + "_" + objectFieldsNames[i];
                _fieldsNameCorrespondency[transAlias] = objectFieldsNames[i];
                fieldBuilder.Append(transAlias);
                fieldBuilder.Append(']');

                if (i != objectFieldsCount - 1)
                {
                    fieldBuilder.Append(',');
                    fieldBuilder.Append(Environment.NewLine);
                }

                fieldBuilder.Append(' ');
            }
            return fieldBuilder.ToString();
        }
        #endregion

        #region pubmethods

        /// <summary>
        /// For a column alias this context did not generate, it writes the name to the console and
        /// rethrows KeyNotFoundException.
        /// </summary>
        public void SetFieldValue(string colName, object fieldVal)
        {
            try
            {
                var name = _fieldsNameCorrespondency[colName];
                _fieldsValues[name] = fieldVal;
            }
            catch (KeyNotFoundException)
            {
                Console.WriteLine("colName : " + colName);
                throw;
            }
        }
        #endregion

        #region pubprops
        public Type Type { get; private set; }

        public int FieldCount
        {
            get
            {
                return _fieldsValues.Count;
            }
        }

        public object FieldValue(string name)
        {
            return _fieldsValues[name];
        }

        public string FieldsString { get; private set; }

        public string TableAlias { get; private set; }

        /// <summary>
        /// Set by the caller to place this context's range in the result columns. ToIndex follows
        /// from it.
        /// </summary>
        public int FromIndex { get; set; }
        public int ToIndex
        {
            get
            {
                return FromIndex + FieldCount - 1;
            }
        }
        #endregion

        public T GetObject<T>()
        {
            // Only a buffer whose values are all DBNull gives default(T). A buffer that was never
            // filled still holds nulls, so it is mapped.
            var nullObject = _fieldsValues.All(a => a.Value is DBNull);
            return nullObject ? default(T) : _mappingSchema.MapDictionaryToObject<T>(_fieldsValues);
        }
    }
}
