/*
 * Extends SqlQuery with queries that follow object relations. It can load an object, or every row
 * of a type, together with its related types. It can select rows through a chain of to-one
 * relations ending at a "top" type, and walk a self-referencing tree with a recursive common table
 * expression. Most public entry points come in pairs: one takes a DbManager from GetDbManager and
 * disposes it only when DisposeDbManager is set, the other does the work on a given DbManager. SQL
 * text is cached in a static dictionary, while foreign-key column lists are cached per instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text;
using BLToolkit.Common;
using BLToolkit.Data;
using BLToolkit.Data.DataProvider;
using Relations = System.Collections.Generic.List<Belvinix.Common.Misc.DataAccess.Base.Relation>;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection.Extension;

namespace Belvinix.Common.Misc.DataAccess.Base
{
    public class SqlQueryEx : SqlQuery
    {
        /// <summary>
        /// The constructors only forward to SqlQuery; none of them fills any cache.
        /// </summary>
        public SqlQueryEx()
        {
        }

        public SqlQueryEx(DbManager db)
            : base(db)
        {
        }

        public SqlQueryEx(DbManager db, bool dispose)
            : base(db, dispose)
        {
        }

        public SqlQueryEx(ExtensionList extensions)
            : base(extensions)
        {
        }

        public virtual T SelectByKeyWithRelated<T>(params object[] keys)
        {
            // The finally block runs even when the select throws, so a DbManager this query owns
            // is released either way, while a caller-supplied one is left open.
            DbManager db = GetDbManager();
            try
            {
                return (T)SelectByKeyWithRelated(db, typeof(T), keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual T SelectByKeyWithRelated<T>(DbManager db, params object[] keys)
        {
            return (T)SelectByKeyWithRelated(db, typeof(T), keys);
        }

        public virtual object SelectByKeyWithRelated(Type type, params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectByKeyWithRelated(db, type, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        /// <summary>
        /// The main object is read by primary key and seeded as a one-element list. FillLists then
        /// loads each related type, passing the same key values as foreign-key parameters with the
        /// requested type as top, so only rows joined back to the main row are fetched.
        /// MapResultSets finally links the loaded objects to each other.
        /// </summary>
        public virtual object SelectByKeyWithRelated(DbManager db, Type type, params object[] keys)
        {
            var mainObj = SelectByKey(db, type, keys);

            var lists = new Dictionary<Type, IList> { { type, new ArrayList { mainObj } } };

            // A second query object on the same DbManager runs every related select on the same
            // connection; its foreign-key cache starts empty.
            FillLists(new SqlQueryEx(db), type, type, lists, keys);

            RelationsHelper.MapResultSets(db.MappingSchema, lists);

            return mainObj;
        }

        public virtual ArrayList SelectByForeignKey(Type type, params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectByForeignKey(db, type, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual ArrayList SelectByForeignKey(DbManager db, Type type, params object[] keys)
        {
            // With no top type, the CreateSqlText override below builds this action through
            // CreateSelectByForeignKeySqlText with a null top. The keys are then bound in the
            // order the foreign-key parameters were added.
            var query = GetSqlQueryInfo(db, type, MethodName_SelectByForeignKey);
            return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList(type);
        }

        public virtual ArrayList SelectByForeignKey(Type type, Type topType, params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectByForeignKey(db, type, topType, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual ArrayList SelectByForeignKey(DbManager db, Type type, Type topType, params object[] keys)
        {
            // The top type becomes part of the cache key, so the same type queried toward
            // different tops gets separately built SQL text.
            var query = GetSqlQueryInfoEx(db, type, MethodName_SelectByForeignKey, topType);
            return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList(type);
        }

        public virtual List<T> SelectByForeignKey<T>(params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectByForeignKey<T>(db, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual List<T> SelectByForeignKey<T>(DbManager db, params object[] keys)
        {
            var query = GetSqlQueryInfo(db, typeof(T), MethodName_SelectByForeignKey);
            return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList<T>();
        }

        public virtual List<T> SelectByForeignKey<T>(Type topType, params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectByForeignKey<T>(db, topType, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual List<T> SelectByForeignKey<T>(DbManager db, Type topType, params object[] keys)
        {
            var query = GetSqlQueryInfoEx(db, typeof(T), MethodName_SelectByForeignKey, topType);
            return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList<T>();
        }

        public virtual List<T> SelectAllWithRelated<T>()
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectAllWithRelated<T>(db);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual List<T> SelectAllWithRelated<T>(DbManager db)
        {
            // SelectAll takes no parameters, and FillLists is later called without keys. As a
            // result, every related type is also loaded in full rather than filtered.
            var query = GetSqlQueryInfo(db, typeof(T), "SelectAll");
            var list = db.SetCommand(query.QueryText).ExecuteList<T>();
            var lists = new Dictionary<Type, IList> { { typeof(T), list } };

            FillLists(new SqlQueryEx(db), typeof(T), typeof(T), lists);
            RelationsHelper.MapResultSets(db.MappingSchema, lists);

            return list;
        }

        public virtual ArrayList SelectAllWithRelated(Type t)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectAllWithRelated(db, t);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public virtual ArrayList SelectAllWithRelated(DbManager db, Type t)
        {
            var query = GetSqlQueryInfo(db, t, "SelectAll");
            var list = db.SetCommand(query.QueryText).ExecuteList(t);
            var lists = new Dictionary<Type, IList> { { t, list } };

            FillLists(new SqlQueryEx(db), t, t, lists);
            RelationsHelper.MapResultSets(db.MappingSchema, lists);

            return list;
        }

        protected override SqlQueryInfo CreateSqlText(DbManager db, Type type, string actionName)
        {
            // Only the foreign-key action is handled here, always with a null top; every other
            // action falls through to the base builder.
            if (actionName == MethodName_SelectByForeignKey)
            {
                return CreateSelectByForeignKeySqlText(db, type, null);
            }

            return base.CreateSqlText(db, type, actionName);
        }

        /// <summary>
        /// These action names serve both as the switch labels in GetSqlQueryInfoEx and as a segment
        /// of its cache key.
        /// </summary>
        public const string MethodName_SelectByForeignKey = "SelectByForeignKey";
        public const string MethodName_SelectTreeByRoot = "SelectTreeByRoot";
        public const string MethodName_SelectSumByTreeRoot = "SelectSumByTreeRoot";
        public const string MethodName_SelectLeafByNode = "SelectLeafByNode";

        /// <summary>
        /// Returns cached SQL for a type, action and top type; the key also includes the provider
        /// name and table name so different dialects or tables never share text. A null top maps to
        /// "$Top". Every lookup and add runs under the lock, so two threads never both add the same
        /// key.
        /// </summary>
        public virtual SqlQueryInfo GetSqlQueryInfoEx(DbManager db, Type type, string actionName, Type top)
        {
            // Example: type MyApp.Order, action SelectByForeignKey and table Orders with a null
            // top gives "MyApp.Order$SelectByForeignKey$<provider>$Orders$$Top". The doubled
            // dollar comes from the separator plus the leading character of the top-name constant.
            string key = type.FullName + '$' + actionName
                         + '$' + db.DataProvider.UniqueName
                         + '$' + GetTableName(type)
                         + '$' + GetTopName(top);
            SqlQueryInfo query;

            lock (_actionSqlQueryInfoExSync)
                if (_actionSqlQueryInfoEx.TryGetValue(key, out query)) return query;

            // The two lock blocks are separate, so another thread may add the key between them.
            // The repeated lookup stops Dictionary.Add from throwing on a duplicate key.
            lock (_actionSqlQueryInfoExSync)
            {
                if (_actionSqlQueryInfoEx.TryGetValue(key, out query))
                {
                    return query;
                }

                switch (actionName)
                {
                    case MethodName_SelectByForeignKey:
                        query = CreateSelectByForeignKeySqlText(db, type, top);
                        break;
                    case MethodName_SelectTreeByRoot:
                        // The tree and leaf actions share one builder that differs only in join
                        // direction; these actions ignore the top type even though it is part of
                        // the key.
                        query = CreateSelectTreeByRootSqlText(db, type, childs: true);
                        break;
                    case MethodName_SelectSumByTreeRoot:
                        query = CreateSelectSumByTreeRootSqlText(db, type, childs: true);
                        break;
                    case MethodName_SelectLeafByNode:
                        query = CreateSelectTreeByRootSqlText(db, type, childs: false);
                        break;
                    default:
                        // Any other action reuses the base class cache, which is then stored again
                        // under the extended key.
                        query = GetSqlQueryInfo(db, type, actionName);
                        break;
                }

                _actionSqlQueryInfoEx.Add(key, query);
            }

            return query;
        }

        private SqlQueryInfo CreateSelectSumByTreeRootSqlText(DbManager db, Type type, bool childs)
        {
            StringBuilder sb;
            string cte;
            var query = BuildSelectByTreeRoot(db, type, childs, out cte, out sb);
            // The "{0}" placeholder is kept in the cached text. SelectSumByTreeRoot fills it with
            // a column name on each call, so one cached query serves any column.
            sb.Append("SELECT SUM({0}) FROM ").Append(cte);
            query.QueryText = sb.ToString();
            return query;

        }

        private SqlQueryInfo CreateSelectTreeByRootSqlText(DbManager db, Type type, bool childs)
        {
            StringBuilder sb;
            string cte;
            var query = BuildSelectByTreeRoot(db, type, childs, out cte, out sb);
            // Here the CTE name is substituted at build time, so the cached text contains no
            // placeholder and runs as is.
            sb.AppendFormat("SELECT * FROM {0}", cte);
            query.QueryText = sb.ToString();
            return query;
        }

        /// <summary>
        /// Builds "WITH [RECURSIVE] cte (columns) AS (anchor SELECT ... WHERE key UNION ALL
        /// recursive SELECT ...)". The anchor row is picked by primary key, and the recursive part
        /// joins the table to the rows already in the CTE. The builder is returned open so the
        /// caller can append the final SELECT.
        /// </summary>
        private SqlQueryInfo BuildSelectByTreeRoot(DbManager db, Type type, bool childs, out string cteTable, out StringBuilder sb)
        {
            ObjectMapper om = db.MappingSchema.GetObjectMapper(type);
            sb = new StringBuilder();

            var query = new SqlQueryInfo(om);

            // For a table named Node, the CTE alias is built from "Node_cte" and the child alias
            // from "Node_cte_child", both passed through the provider's alias quoting.
            cteTable = db.DataProvider.Convert(GetTableName(type) + "_cte", ConvertType.NameToQueryTableAlias).ToString();
            const string cteChildTable = "cte_child";
            string cteTableAsChild = db.DataProvider.Convert(GetTableName(type) + '_' + cteChildTable, ConvertType.NameToQueryTableAlias).ToString();

            // PostgreSQL requires the RECURSIVE keyword for a self-referencing CTE, while the
            // other providers accept plain WITH.
            sb.AppendFormat(db.DataProvider.Name == "PostgreSQL" ? "WITH RECURSIVE {0}\n" : "WITH {0}\n", cteTable);
            sb.AppendLine("(");
            foreach (MemberMapper mm in GetFieldList(om))
            sb.AppendFormat("\t{0},\n", db.DataProvider.Convert(mm.Name, ConvertType.NameToQueryField));
            // This drops the comma and newline after the last column; the removal counts on each
            // column line ending in exactly ",\n".
            sb.Remove(sb.Length - 2, 2);
            sb.AppendLine(")");

            sb.AppendLine("AS");
            sb.AppendLine("(");
            sb.AppendLine("\t SELECT");
            foreach (MemberMapper mm in GetFieldList(om))
                sb.AppendFormat("\t\t{0},\n", db.DataProvider.Convert(mm.Name, ConvertType.NameToQueryField));
            // After the trailing ",\n" is removed, the tab at the start of the FROM line is what
            // separates the last column from FROM.
            sb.Remove(sb.Length - 2, 2);
            sb.AppendFormat("\tFROM {0}\n", db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));

            //where
            sb.Append("\t");
            // This appends the primary-key condition for the anchor row; its parameters are what
            // GetParameters later binds the caller's key values to.
            AddWherePK(db, query, sb, -1);
            sb.AppendLine("\n\tUNION All");
            sb.AppendLine("\tSELECT");
            foreach (MemberMapper mm in GetFieldList(om))
                sb.AppendFormat("\t\t{0}.{1},\n", cteTableAsChild, db.DataProvider.Convert(mm.Name, ConvertType.NameToQueryField));
            sb.Remove(sb.Length - 2, 2);
            sb.AppendFormat("\tFROM {0} As {1}\n", db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable), cteTableAsChild);

            // Only the first key field is used in the recursive join, so the tree is followed
            // through a single-column key.
            var pk = db.DataProvider.Convert(GetKeyFieldList(db, type)[0].Name, ConvertType.NameToQueryField);
            string parentKey = string.Empty;
            // The parent key is taken from the first member carrying ParentKeyAttribute. The
            // attribute's Name, when set, replaces the member name as the column.
            foreach (MemberMapper mm in om)
            {
                ParentKeyAttribute[] attrs = mm.MemberAccessor.GetAttributes<ParentKeyAttribute>();
                if (attrs != null && attrs.Length > 0)
                {
                    parentKey = db.DataProvider.Convert(
                        string.IsNullOrEmpty(attrs[0].Name)
                        ? mm.Name
                        : attrs[0].Name
                        , ConvertType.NameToQueryField)
                        .ToString();
                    break;
                }
            }

            // Take rows 1 (no parent), 2 (parent 1) and 3 (parent 2). With childs set, the join
            // matches a row's parent key to a CTE row's key, so starting at 1 yields 1, 2 and 3.
            // Otherwise the join matches a row's key to a CTE row's parent key, so starting at 3
            // yields 3, 2 and 1.
            if (childs)
                sb.AppendFormat("\tINNER JOIN {0} ON {1}.{2} = {0}.{3}\n", cteTable, cteTableAsChild, parentKey, pk);
            else
                sb.AppendFormat("\tINNER JOIN {0} ON {1}.{2} = {0}.{3}\n", cteTable, cteTableAsChild, pk, parentKey);
            sb.AppendLine(")");
            return query;
        }

        /// <summary>
        /// Produces "SELECT table.* FROM table", then the to-one join chain toward top, then a
        /// WHERE clause on the foreign-key fields. Its parameters carry the "_WFK" suffix.
        /// </summary>
        protected virtual SqlQueryInfo CreateSelectByForeignKeySqlText(DbManager db, Type type, Type top)
        {
            ObjectMapper om = db.MappingSchema.GetObjectMapper(type);
            StringBuilder sb = new StringBuilder();
            var query = new SqlQueryInfo(om);

            sb.Append("SELECT\n");
            sb.AppendFormat("\t{0}.*,\n", db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));
            // Only the comma is removed here, keeping the newline, so "\tOrders.*,\n" becomes
            // "\tOrders.*\n".
            sb.Remove(sb.Length - 2, 1);
            sb.AppendFormat("FROM\n\t{0}\n", db.DataProvider.Convert(GetTableName(type), ConvertType.NameToQueryTable));
            AddInnerJoin(sb, db, type, top);
            AddWhereFK(db, query, sb, query.ObjectType, top);

            query.QueryText = sb.ToString();

            return query;
        }

        /// <summary>
        /// Walks the to-one relations of a type depth-first. Each one emits an INNER JOIN to the
        /// destination table, pairing master and slave index fields one by one and joining the
        /// pairs with AND.
        /// </summary>
        protected void AddInnerJoin(StringBuilder sb, DbManager db, Type from, Type top)
        {
            var relations = RelationsHelper.GetRelations(from, db.MappingSchema);
            foreach (Relation relation in relations)
            {
                if (relation.IsToOne)
                {
                    Type slaveType = relation.Destination;
                    sb.AppendFormat("INNER JOIN {0} ON", db.DataProvider.Convert(GetTableName(relation.Destination), ConvertType.NameToQueryTable));
                    for (int i = 0; i < relation.MasterIndex.Fields.Length; i++)
                    {
                        if (i > 0) sb.Append(" AND");
                        sb.AppendFormat(" {0}.{1} = {2}.{3}",
                                        db.DataProvider.Convert(GetTableName(from), ConvertType.NameToQueryTable), db.DataProvider.Convert(relation.MasterIndex.Fields[i], ConvertType.NameToQueryTable),
                                        db.DataProvider.Convert(GetTableName(slaveType), ConvertType.NameToQueryTable), db.DataProvider.Convert(relation.SlaveIndex.Fields[i], ConvertType.NameToQueryTable));
                    }
                    sb.Append('\n');

                    // Recursion stops once the destination is the top type, so the joins end at
                    // the table the WHERE clause filters on. With a null top, this test never
                    // matches and every reachable to-one relation is joined.
                    if (!slaveType.Equals(top))
                        AddInnerJoin(sb, db, slaveType, top);
                }
            }
        }

        /// <summary>
        /// Each foreign-key field is qualified by the table of the type that declares the member,
        /// which can be a joined table rather than the selected one.
        /// </summary>
        protected void AddWhereFK(DbManager db, SqlQueryInfo query, StringBuilder sb, Type type, Type top)
        {
            sb.Append( "WHERE\n");
            var keys = GetForeignKeyFieldList(db, type, top);
            // A type with no foreign-key path to top cannot be filtered, so the build fails here
            // instead of producing a WHERE clause with no conditions.
            if (keys.Length == 0)
                throw new DataAccessException(string.Format("No foreign key field(s) in the type '{0}'.", type.FullName));
            foreach (MemberMapper mm in keys)
            {
                // The parameter is tied to the member name, and the order of the keys array fixes
                // the order in which the caller's values are bound.
                SqlQueryParameterInfo pk = query.AddParameter(db.DataProvider.Convert(mm.Name + "_WFK", ConvertType.NameToQueryParameter).ToString(), mm.Name);
                sb.AppendFormat("\t{0}.{1} = {2} AND\n", 
                    db.DataProvider.Convert(GetTableName(mm.MemberAccessor.PropertyDescriptor.ComponentType), ConvertType.NameToQueryTable), 
                    db.DataProvider.Convert(pk.FieldName, ConvertType.NameToQueryField), 
                    pk.ParameterName);
            }
            // Removes the trailing " AND\n" (five characters) left after the last condition.
            sb.Remove(sb.Length - 5, 5);
        }

        public List<T> SelectTreeByRoot<T>(DbManager db, params object[] keys)
        {
            var query = GetSqlQueryInfoEx(db, typeof(T), MethodName_SelectTreeByRoot, null);
            return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList<T>();
        }

        /// <summary>
        /// The selector body is cast directly to MemberExpression, so it must be a plain member
        /// access such as x =&gt; x.Amount; an expression like x =&gt; x.Amount + 1 throws
        /// InvalidCastException. The member's mapped column name is substituted into the cached
        /// "{0}", and the single result is read with ExecuteScalar.
        /// </summary>
        public TR SelectSumByTreeRoot<T, TR>(DbManager db, Expression<Func<T, TR>> selector, params object[] keys)
        {
            var query = GetSqlQueryInfoEx(db, typeof(T), MethodName_SelectSumByTreeRoot, null);
            var select = (MemberExpression)selector.Body;
            MemberMapper mm = db.MappingSchema.GetObjectMapper(typeof(T))[select.Member.Name, true];
            string sqlQueryText = String.Format(query.QueryText, db.DataProvider.Convert(mm.Name, ConvertType.NameToQueryField));
            return db.SetCommand(sqlQueryText, query.GetParameters(db, keys)).ExecuteScalar<TR>();
        }

        public List<T> SelectTreeByRoot<T>(params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectTreeByRoot<T>(db, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }

        public List<T> SelectLeafByNode<T>(DbManager db, params object[] keys)
        {
            var query = GetSqlQueryInfoEx(db, typeof(T), MethodName_SelectLeafByNode, null);
            return db.SetCommand(query.QueryText, query.GetParameters(db, keys)).ExecuteList<T>();
        }

        public List<T> SelectLeafByNode<T>(params object[] keys)
        {
            DbManager db = GetDbManager();
            try
            {
                return SelectLeafByNode<T>(db, keys);
            }
            finally
            {
                if (DisposeDbManager)
                    db.Dispose();
            }
        }


        /// <summary>
        /// The cache key combines type, top name and provider name. The search runs first from type
        /// toward top; if it finds nothing, it runs again from top toward type, so a relation
        /// declared on either side can supply the fields.
        /// </summary>
        protected virtual MemberMapper[] GetForeignKeyFieldList(DbManager db, Type type, Type top)
        {
            string key = type.FullName + '$' + GetTopName(top) + '$' + db.DataProvider.Name;
            MemberMapper[] mm;
            if (_foreignKeys.TryGetValue(key, out mm)) return mm;

            var mmList = new List<MemberMapper>();
            FindForeignKeyFieldList(db, mmList, type, top);
            if (mmList.Count == 0)
                FindForeignKeyFieldList(db, mmList, top, type);

            // The list is copied into an array, which is then cached and returned on every later
            // call with the same key.
            mm = new MemberMapper[mmList.Count];
            for (int i = 0; i < mmList.Count; ++i)
                mm[i] = mmList[i];
            _foreignKeys.Add(key, mm);

            return mm;
        }

        /// <summary>
        /// This cache belongs to each instance, unlike the static SQL cache, so the fresh instances
        /// created for related loads rebuild it.
        /// </summary>
        readonly Dictionary<string, MemberMapper[]> _foreignKeys = new Dictionary<string, MemberMapper[]>();

        /// <summary>
        /// Searches depth-first through to-one relations. With a top type, it adds the slave index
        /// fields of every relation whose destination is top, looked up on top's mapper. With a
        /// null top, it adds the first relation's slave fields, but only if nothing was collected
        /// yet. Example: Order has a to-one relation to Customer with slave field Id and top is
        /// Customer, so Customer's Id member is added.
        /// </summary>
        List<MemberMapper> FindForeignKeyFieldList(DbManager db, List<MemberMapper> mmList, Type type, Type top)
        {
            TypeExtension te = TypeExtension.GetTypeExtension(type, Extensions);

            var relations = RelationsHelper.GetRelations(type, db.MappingSchema);

            foreach (Relation relation in relations)
            {
                if (relation.IsToOne)
                {
                    if (relation.Destination == null)
                        throw new InvalidOperationException("relation.Destination");

                    // The recursion runs before the current relation's own check, so fields found
                    // deeper in the chain are listed first.
                    FindForeignKeyFieldList(db, mmList, relation.Destination, top);

                    if (relation.Destination == top && top != null || mmList.Count == 0 && top == null)
                    {
                        ObjectMapper om = db.MappingSchema.GetObjectMapper(top != null ? top : relation.Destination);

                        foreach (NameOrIndexParameter noip in relation.SlaveIndex.Fields)
                        {
                            mmList.Add(om[noip.Name]);
                        }
                    }
                }
            }


            return mmList;
        }

        const string TopConst = "$Top";

        static string GetTopName(Type top)
        {
            // A null top maps to a fixed name so that top-less queries still get a distinct,
            // non-null segment in both cache keys.
            if (top == null)
                return TopConst;
            
            return top.FullName;
        }

        void FillLists(SqlQueryEx query, Type type, Type top, Dictionary<Type, IList> lists, params object[] keys)
        {
            // For each relation whose destination has no list yet, this loads that type and then
            // recurses into it. The ContainsKey check keeps a type from being loaded twice and
            // ends recursion when relations form a cycle.
            var relations = RelationsHelper.GetRelations(type);
        
                foreach (Relation relation in relations)
                {
                    if (!lists.ContainsKey(relation.Destination))
                    {
                        IList collection;

                        // Null or empty keys mean no filter, so the whole destination table is
                        // read. Otherwise, rows are selected through the foreign-key path to top
                        // using the caller's keys.
                        if (keys == null || keys.Length == 0)
                            collection = query.SelectAll(relation.Destination);
                        else
                            collection = query.SelectByForeignKey(relation.Destination, top, keys);

                        lists.Add(relation.Destination, collection);
                        FillLists(query, relation.Destination, top, lists, keys);
                    }
                }
        }

        /// <summary>
        /// This cache is static, so it is shared by all instances and threads; every read and write
        /// goes through the lock object below.
        /// </summary>
        readonly static Dictionary<string, SqlQueryInfo> _actionSqlQueryInfoEx = new Dictionary<string, SqlQueryInfo>();
        static readonly object _actionSqlQueryInfoExSync = new object();
    }

}
