// Stand-in for BLToolkit (not served by any registry): mapping schema and object mappers, written from their callers.
// MappingSchema is linq2db's, with the BLToolkit attributes read by MetadataReader and the conversions the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BLToolkit.Common;
using BLToolkit.Reflection;

namespace BLToolkit.Mapping
{
	public class MappingSchema : LinqToDB.Mapping.MappingSchema
	{
		public static readonly MappingSchema Default = new MappingSchema();

		public MappingSchema() : base("BLToolkit")
		{
			AddMetadataReader(new MetadataReader());
		}

		public Reflection.Extension.ExtensionList Extensions
		{
			get { return _extensions; }
		}

		readonly Reflection.Extension.ExtensionList _extensions = new Reflection.Extension.ExtensionList();

		public MetadataProvider MetadataProvider
		{
			get { return _metadataProvider; }
		}

		readonly MetadataProvider _metadataProvider = new MetadataProvider();

		public ObjectMapper GetObjectMapper(Type type)
		{
			return Map.GetObjectMapper(type);
		}

		/// <summary>Puts the objects of each result set into the containers of their master objects (AddRelation): a list
		/// container gets every slave whose key equals the master's, any other container the first one.</summary>
		public void MapResultSets(MapResultSet[] resultSets)
		{
			foreach (var master in resultSets)
				foreach (var r in master.Relations)
				{
					var slaves = new Dictionary<string, List<object>>();
					foreach (var o in r.SlaveResultSet.List)
					{
						var key = r.SlaveIndex.GetKey(o);
						List<object> l;
						if (!slaves.TryGetValue(key, out l))
							slaves.Add(key, l = new List<object>());
						l.Add(o);
					}
					foreach (var o in master.List)
					{
						List<object> found;
						slaves.TryGetValue(r.MasterIndex.GetKey(o), out found);
						var container = TypeAccessor.GetAccessor(o.GetType())[r.ContainerName];
						var list      = container.GetValue(o) as IList;
						if (list != null && !container.Type.IsArray)
						{
							if (found != null)
								foreach (var s in found)
									list.Add(s);
						}
						else if (found != null)
							container.SetValue(o, found[0]);
					}
				}
		}

		/// <summary>What a null string member is written as.</summary>
		public string DefaultStringNullValue
		{
			get { return null; }
		}

		public int ConvertToInt32(object value)
		{
			return System.Convert.ToInt32(value);
		}

		/// <summary>A new T with the values of the source object's members of the same name.</summary>
		public T MapObjectToObject<T>(object sourceObject, params object[] parameters)
		{
			var dest = TypeAccessor.CreateInstance<T>();
			Map.GetObjectMapper(sourceObject.GetType()).CopyTo(sourceObject, dest);
			return dest;
		}

		/// <summary>Adds the list's objects to the dictionary under the value of their key member.</summary>
		public IDictionary<TK, T> MapListToDictionary<TK, T>(ICollection sourceList, IDictionary<TK, T> destDictionary, NameOrIndexParameter keyFieldNameOrIndex, params object[] parameters)
		{
			foreach (var item in sourceList)
				destDictionary[(TK)Map.GetObjectMapper(item.GetType()).GetValue(item, keyFieldNameOrIndex.Name)] = (T)item;
			return destDictionary;
		}
	}

	public interface IMapDataSource
	{
		object GetValue(object o, string name);
	}

	public static class Map
	{
		public static MappingSchema DefaultSchema
		{
			get { return MappingSchema.Default; }
		}

		static readonly Dictionary<Type, ObjectMapper> _mappers = new Dictionary<Type, ObjectMapper>();

		public static ObjectMapper GetObjectMapper(Type type)
		{
			type = TypeBuilder.TypeFactory.GetOriginalType(type);
			lock (_mappers)
			{
				ObjectMapper om;
				if (!_mappers.TryGetValue(type, out om))
					_mappers.Add(type, om = new ObjectMapper(type));
				return om;
			}
		}
	}

	/// <summary>Reads and writes the mapped members of a type (properties and fields, by member name or MapField name).</summary>
	public class ObjectMapper : IMapDataSource, IEnumerable
	{
		readonly Dictionary<string, MemberInfo> _members = new Dictionary<string, MemberInfo>();
		readonly List<MemberMapper> _mappers = new List<MemberMapper>();
		readonly Dictionary<string, string> _paths = new Dictionary<string, string>();

		public ObjectMapper()
		{
		}

		internal ObjectMapper(Type type)
		{
			Init(Map.DefaultSchema, type);
		}

		public virtual void Init(MappingSchema mappingSchema, Type type)
		{
			MappingSchema = mappingSchema;
			TypeAccessor  = TypeAccessor.GetAccessor(type);
			Extension     = Reflection.Extension.TypeExtension.GetTypeExtension(type, mappingSchema.Extensions);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			var members = type.GetProperties(flags).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
				.Concat(type.GetFields(flags))
				.Where(m => !m.IsDefined(typeof(MapIgnoreAttribute), true));
			// class-level MapField("UserId", "User.Id"): the field names a member of a nested object
			foreach (MapFieldAttribute mf in Attribute.GetCustomAttributes(type, typeof(MapFieldAttribute), true))
				if (mf.OrigName != null)
					_paths[mf.MapName] = mf.OrigName;
			foreach (var m in members)
			{
				_members[m.Name] = m;
				var mf = (MapFieldAttribute)Attribute.GetCustomAttribute(m, typeof(MapFieldAttribute), true);
				if (mf != null && !_members.ContainsKey(mf.MapName))
					_members[mf.MapName] = m;
				var ma = new MemberAccessor(TypeAccessor, m);
				_mappers.Add(CreateMemberMapper(new MapMemberInfo
				{
					MemberAccessor = ma, Type = ma.Type, MappingSchema = mappingSchema, MemberExtension = Extension[m.Name],
					Name = GetFieldName(ma), MemberName = m.Name, Nullable = GetNullable(ma),
				}));
			}
		}

		public TypeAccessor                        TypeAccessor  { get; private set; }
		public MappingSchema                       MappingSchema { get; private set; }
		protected Reflection.Extension.TypeExtension Extension   { get; private set; }

		public MemberMapper this[string fieldName]
		{
			get { return this[fieldName, false]; }
		}

		/// <summary>The mapper of a member by its field name (or, with byPropertyName, by its member name).</summary>
		public MemberMapper this[string name, bool byPropertyName]
		{
			get { return _mappers.FirstOrDefault(m => (byPropertyName ? m.MemberName : m.Name) == name); }
		}

		public IEnumerator GetEnumerator()
		{
			return _mappers.GetEnumerator();
		}

		protected MemberMapper CreateMemberMapper(MapMemberInfo mapMemberInfo)
		{
			var attr = mapMemberInfo.MemberAccessor.GetAttribute<MemberMapperAttribute>();
			var mm   = attr != null ? (MemberMapper)Activator.CreateInstance(attr.MemberMapperType) : new MemberMapper();
			mm.Init(mapMemberInfo);
			return mm;
		}

		protected virtual string GetFieldName(MemberAccessor memberAccessor)
		{
			var mf = memberAccessor.GetAttribute<MapFieldAttribute>();
			return mf != null && mf.MapName != null ? mf.MapName : memberAccessor.Name;
		}

		protected virtual string GetFieldStorage(MemberAccessor memberAccessor)
		{
			return null;
		}

		protected virtual bool GetInheritanceDiscriminator(MemberAccessor memberAccessor)
		{
			return false;
		}

		protected virtual bool GetTrimmable(MemberAccessor memberAccessor)
		{
			return false;
		}

		protected virtual bool GetSqlIgnore(MemberAccessor memberAccessor)
		{
			return false;
		}

		protected virtual object GetDefaultValue(MemberAccessor memberAccessor)
		{
			return null;
		}

		protected virtual bool GetNullable(MemberAccessor memberAccessor)
		{
			return memberAccessor.GetAttribute<NullableAttribute>() != null || !memberAccessor.Type.IsValueType;
		}

		protected virtual object GetNullValue(MemberAccessor memberAccessor, bool isNullable)
		{
			return null;
		}

		/// <summary>The value of a member, or of a member of a nested object by a dotted path ("Category.Name").</summary>
		public object GetValue(object o, string name)
		{
			string path;
			if (_paths.TryGetValue(name, out path))
				name = path;
			var dot = name.IndexOf('.');
			var m   = _members[dot < 0 ? name : name.Substring(0, dot)];
			var v   = m is PropertyInfo ? ((PropertyInfo)m).GetValue(o, null) : ((FieldInfo)m).GetValue(o);
			return dot < 0 || v == null ? v : Map.GetObjectMapper(v.GetType()).GetValue(v, name.Substring(dot + 1));
		}

		/// <summary>Copies the members to a destination object that has members of the same names.</summary>
		internal void CopyTo(object source, object dest)
		{
			var destMapper = Map.GetObjectMapper(dest.GetType());
			foreach (var m in _members.Where(p => p.Key == p.Value.Name).Select(p => p.Value))
			{
				MemberInfo d;
				if (!destMapper._members.TryGetValue(m.Name, out d))
					continue;
				var v = m is PropertyInfo ? ((PropertyInfo)m).GetValue(source, null) : ((FieldInfo)m).GetValue(source);
				if (d is PropertyInfo) ((PropertyInfo)d).SetValue(dest, v, null);
				else                   ((FieldInfo)d).SetValue(dest, v);
			}
		}
	}

	public class ObjectMapper<T>
	{
		public static ObjectMapper Instance
		{
			get { return Map.GetObjectMapper(typeof(T)); }
		}
	}
}
