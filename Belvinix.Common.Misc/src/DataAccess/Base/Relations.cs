/*
 * Builds and caches a list of Relation records for each type, one per member marked with
 * RelationAttribute, and then uses them to link several result lists into master/detail object
 * graphs through BLToolkit's MapResultSets. GetRelations reads each attributed member and fills a
 * missing master index from the ordered primary key fields of the destination or holding type. A
 * missing slave index is copied from the master index. For to-one relations it also finds or
 * builds a MemberMapper. MapResultSets wraps each source list in a MapResultSet, adds the
 * relations whose destination type is also among the sources, and hands the whole set to the
 * schema. The cache is a static dictionary keyed by type alone and guarded by a lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Common;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.Reflection.Extension;

namespace Belvinix.Common.Misc.DataAccess.Base
{
    /// <summary>
    /// Связь
    /// </summary>
    public class ParentKeyAttribute : Attribute
    {
        /// <summary>
        /// Название свойства
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Отношения
    /// </summary>
    public class Relation
    {
        /// <summary>
        /// Назначен
        /// </summary>
        public Type Destination;
        /// <summary>
        /// Указатель мастера
        /// </summary>
        public MapIndex MasterIndex;
        /// <summary>
        /// Указатель подчиненного
        /// </summary>
        public MapIndex SlaveIndex;
        /// <summary>
        /// Контейнер
        /// </summary>
        public string Container;

        /// <summary>
        /// Сопоставитель извлечения значения ключа в объекте подчиненного
        /// </summary>
        public MemberMapper MemberMapper;
        /// <summary>
        /// Тип
        /// </summary>
        public Type HolderType;

        /// <summary>
        /// Explicit to-one flag copied from the attribute; the getter also derives to-one from
        /// HolderType.
        /// </summary>
        private bool _isToOne;

        /// <summary>
        /// One-to-many or one-to-one.
        /// </summary>
        public bool IsToOne
        {
            // A holder type that is not IEnumerable counts as to-one even when the flag is false.
            // For example, a property of type Customer is to-one, while a List<Line> property is
            // to-many unless the flag was set.
            get { return _isToOne || !TypeHelper.IsSameOrParent(typeof(IEnumerable), HolderType); }
            set { _isToOne = value; }
        }
    }

    /// <summary>
    /// Отношения
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public class RelationAttribute : Attribute
    {
        /// <summary>
        /// A null index here tells GetRelations to derive it: the master from primary keys, the
        /// slave from the master.
        /// </summary>
        private MapIndex _masterIndex;
        private MapIndex _slaveIndex;
        private Type _slave;
        private bool _isToOne;

        /// <summary>
        /// Указатель мастера
        /// </summary>
        public MapIndex MasterIndex
        {
            get { return _masterIndex; }
            set { _masterIndex = value; }
        }

        /// <summary>
        /// Указатель подчиненного
        /// </summary>
        public MapIndex SlaveIndex
        {
            get { return _slaveIndex; }
            set { _slaveIndex = value; }
        }

        /// <summary>
        /// Назначен
        /// </summary>
        public Type Destination
        {
            get { return _slave; }
            set { _slave = value; }
        }

        /// <summary>
        /// One-to-one or one-to-many relation.
        /// </summary>
        public bool IsToOne
        {
            get { return _isToOne; }
            set { _isToOne = value; }
        }

        /// <summary>
        /// Отношения
        /// </summary>
        /// <param name="masterIndex">Указатель мастера</param>
        /// <param name="slaveIndex">Указатель подчиненного</param>
        public RelationAttribute(string masterIndex, string slaveIndex)
        {
            // With both indexes given, GetRelations uses them as they are and derives nothing.
            MasterIndex = new MapIndex(masterIndex);
            SlaveIndex = new MapIndex(slaveIndex);
        }

        /// <summary>
        /// Отошения
        /// </summary>
        /// <param name="slaveIndex">Указатель подчиненного</param>
        public RelationAttribute(string slaveIndex)
        {
            // The master index stays null, so GetRelations fills it from primary key fields.
            SlaveIndex = new MapIndex(slaveIndex);
        }

        /// <summary>
        /// Отошения
        /// </summary>
        public RelationAttribute()
        {
        }
    }

    /// <summary>
    /// Помощь для связей
    /// </summary>
    public static class RelationsHelper
    {
        /// <summary>
        /// Keyed by type only, so the schema passed on the first call for a type decides the cached
        /// result for every later call. The same list instances are returned to all callers.
        /// </summary>
        private static Dictionary<Type, List<Relation>> _typesRelations =
            new Dictionary<Type, List<Relation>>();

        /// <summary>
        /// Guards every read and write of _typesRelations.
        /// </summary>
        private static object _syncRoot = new object();

        /// <summary>
        /// Получить внутренний объект мапера
        /// </summary>
        private class InternalObjectMapper : ObjectMapper
        {
            /// <summary>
            /// Builds a MapMemberInfo by hand for a member that the regular object mapper does not
            /// expose, reusing the protected metadata getters of ObjectMapper.
            /// </summary>
            public MemberMapper CreateMemberMapper(MappingSchema mappingSchema, MemberAccessor ma)
            {
                var mapInfo = new MapMemberInfo();

                // Reads a custom DbType attribute of the database field. 
                //
                var dbTypeAttr = ma.GetAttribute<BLToolkit.DataAccess.DbTypeAttribute>();

                // The DbType is applied only when the attribute is present, and the size only when
                // the attribute also carries one.
                if (dbTypeAttr != null)
                {
                    mapInfo.DbType = dbTypeAttr.DbType;
                    mapInfo.IsDbTypeSet = true;
                    if (dbTypeAttr.Size.HasValue)
                    {
                        mapInfo.DbSize = dbTypeAttr.Size.Value;
                        mapInfo.IsDbSizeSet = true;
                    }
                }

                // Initialize optional members of the MapMemberInfo.
                //
                mapInfo.MemberAccessor = ma;
                mapInfo.Type = ma.Type;
                mapInfo.MappingSchema = mappingSchema;
                
                mapInfo.MemberExtension = Extension[ma.Name];
                mapInfo.Name = GetFieldName(ma);
                mapInfo.MemberName = ma.Name;
                mapInfo.Storage = GetFieldStorage(ma); ;
                mapInfo.IsInheritanceDiscriminator = GetInheritanceDiscriminator(ma);
                mapInfo.Trimmable = GetTrimmable(ma);
                mapInfo.SqlIgnore = GetSqlIgnore(ma);
                mapInfo.DefaultValue = GetDefaultValue(ma);
                mapInfo.Nullable = GetNullable(ma);
                mapInfo.NullValue = GetNullValue(ma, mapInfo.Nullable);

                // The base ObjectMapper turns the filled MapMemberInfo into the actual
                // MemberMapper.
                return CreateMemberMapper(mapInfo);
            }
        }


        /// <summary>
        /// Получить список отношений
        /// </summary>
        /// <param name="type">Тип</param>
        public static List<Relation> GetRelations(Type type)
        {
            // Uses Map.DefaultSchema, but a result already cached under another schema is returned
            // unchanged.
            return GetRelations(type, Map.DefaultSchema);
        }

        /// <summary>
        /// Returns the primary key mappers of a type, skipping SqlIgnore and non-scalar members,
        /// sorted by key order. For example, Id with order 1 and Code with order 0 give [Code, Id].
        /// </summary>
        private static MemberMapper[] GetKeyFieldList(MappingSchema ms, Type type)
        {
            var om = ms.GetObjectMapper(type);

            var ext = TypeExtension.GetTypeExtension(om.TypeAccessor.OriginalType, ms.Extensions);
            var pkList = new List<Tuple<MemberMapper, int>>();

            foreach (MemberMapper mapper in om)
            {
                if (mapper.MapMemberInfo.SqlIgnore)
                    continue;

                var ma = mapper.MapMemberInfo.MemberAccessor;

                if (!TypeHelper.IsScalar(ma.Type))
                    continue;

                bool isPk;
                var order = ms.MetadataProvider.GetPrimaryKeyOrder(type, ext, ma, out isPk);

                if (isPk)
                    pkList.Add(new Tuple<MemberMapper, int>(mapper, order));
            }
            return pkList.OrderBy(e => e.Item2).Select(e => e.Item1).ToArray();
        }

        /// <summary>
        /// Получить список отношений
        /// </summary>
        /// <param name="type">Тип</param>
        /// <param name="ms">Схема реляции</param>
        public static List<Relation> GetRelations(Type type, MappingSchema ms)
        {
            List<Relation> relations;

            // The whole build runs under the lock, so each type is built once and concurrent
            // callers wait for it.
            lock (_syncRoot)
            {
                if (_typesRelations.TryGetValue(type, out relations))
                    return relations;

                relations = new List<Relation>();

                var om = ms.GetObjectMapper(type);

                foreach (MemberAccessor ma in TypeAccessor.GetAccessor(type))
                {
                    var attr = ma.GetAttribute<RelationAttribute>();

                    if (attr == null)
                        continue;

                    // A scalar member becomes a relation only when its attribute names a
                    // Destination.
                    if (TypeHelper.IsScalar(ma.Type) && TypeHelper.IsScalar(ma.Type) && attr.Destination == null)
                        continue;

                    var relation = new Relation();

                    // Without an explicit Destination this is the member type, which for a
                    // collection member is the collection type itself.
                    relation.Destination = attr.Destination ?? ma.Type;
                    relation.MasterIndex = attr.MasterIndex;
                    relation.SlaveIndex = attr.SlaveIndex;
                    relation.Container = ma.Name;
                    relation.HolderType = ma.Type;
                    relation.IsToOne = attr.IsToOne;
                    // Only to-one relations get a mapper. GetMemberMapper throws if none can be
                    // found, and then nothing is cached for the type.
                    relation.MemberMapper = relation.IsToOne ? GetMemberMapper(om, ma) : null;

                    if (relation.MasterIndex == null)
                    {
                        // Keys come from the destination when the member is not enumerable or is
                        // flagged to-one, and otherwise from the declaring type. For example,
                        // Order.Customer uses Customer's keys, while Order.Lines as a List uses
                        // Order's keys.
                        var fl = GetKeyFieldList(ms,
                            !TypeHelper.IsSameOrParent(typeof(IEnumerable), ma.Type)
                            || relation.IsToOne
                                ? relation.Destination
                                : type);

                        var nameList = new string[fl.Length];

                        for (var i = 0; i < fl.Length; i++)
                            nameList[i] = fl[i].Name;

                        relation.MasterIndex = new MapIndex(nameList);
                    }

                    // With no slave index, the detail side is matched on the same field names as
                    // the master.
                    if (relation.SlaveIndex == null)
                        relation.SlaveIndex = relation.MasterIndex;

                    relations.Add(relation);
                }

                // The list is cached even when empty, so types without relations are not scanned
                // again.
                _typesRelations.Add(type, relations);
            }

            return relations;
        }

        /// <summary>
        /// Tries an exact name lookup first, then the first mapper whose name starts with the
        /// member name and a dot, then a freshly built mapper; it throws if all three fail.
        /// </summary>
        private static MemberMapper GetMemberMapper(ObjectMapper om, MemberAccessor @ma)
        {
            var memberMapper = om[@ma.Name, true];

            if (memberMapper != null)
                return memberMapper;

            foreach (MemberMapper mm in om)
                if (mm.MemberName.StartsWith(@ma.Name + "."))
                    return mm;

            memberMapper = CreateMemberMapper(om.TypeAccessor.Type, om.MappingSchema, @ma);

            if (memberMapper != null)
                return memberMapper;

            throw new InvalidOperationException("No MemberMapper can be found for " + @ma.Name);
        }

        /// <summary>
        /// A new InternalObjectMapper is created and initialised for the type on every call, and it
        /// is not cached.
        /// </summary>
        private static MemberMapper CreateMemberMapper(Type type, MappingSchema mappingSchema, MemberAccessor ma)
        {
            var om = new InternalObjectMapper();
            om.Init(mappingSchema, type);
            return om.CreateMemberMapper(mappingSchema, ma);
        }

        /// <summary>
        /// Сопоставить результат
        /// </summary>
        /// <param name="map">Схема Map'a</param>
        /// <param name="source">Исходник</param>
        public static void MapResultSets(MappingSchema map, Dictionary<Type, IList> source)
        {
            var keys = new List<Type>(source.Keys);

            var items = new Dictionary<Type, MapResultSet>();

            foreach (var type in keys)
                items.Add(type, new MapResultSet(type, source[type]));

            // Relations to types that have no list in the source are ignored. The arguments are
            // passed slave index first, then master index, then container name.
            foreach (var item in items)
                foreach (var relation in GetRelations(item.Key, map))
                    if (items.ContainsKey(relation.Destination))
                        item.Value.AddRelation(items[relation.Destination], relation.SlaveIndex, relation.MasterIndex,
                                               relation.Container);

            map.MapResultSets(new List<MapResultSet>(items.Values).ToArray());
        }

        /// <summary>
        /// Сопоставить результат
        /// </summary>
        /// <param name="map">Схема Map'a</param>
        /// <param name="typeList">Список типов</param>
        public static void MapResultSets(this MappingSchema map, params object[] typeList)
        {
            // typeList alternates Type and IList, for example (typeof(Order), orders,
            // typeof(Line), lines). An odd count causes an index error, and a repeated type causes
            // Dictionary.Add to throw.
            var resultSets = new Dictionary<Type, IList>();

            for (var i = 0; i < typeList.Length; i += 2)
                resultSets.Add((Type)typeList[i], (IList)typeList[i + 1]);

            MapResultSets(map, resultSets);
        }
    }
}
