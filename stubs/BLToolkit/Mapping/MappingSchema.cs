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
	public partial class MappingSchema : LinqToDB.Mapping.MappingSchema
	{
		public static readonly MappingSchema Default = new MappingSchema();

		public MappingSchema() : base("BLToolkit")
		{
			AddMetadataReader(new MetadataReader());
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
		int    Count { get; }
		string GetName(int index);
		int    GetOrdinal(string name);
		int    GetInt32(object o, int index);
		byte   GetByte(object o, int index);
	}

	public static partial class Map
	{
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
	public partial class ObjectMapper : IMapDataSource
	{
		readonly Dictionary<string, MemberInfo> _members = new Dictionary<string, MemberInfo>();

		internal ObjectMapper(Type type)
		{
			TypeAccessor = TypeAccessor.GetAccessor(type);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			var members = type.GetProperties(flags).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !TypeBuilder.TypeFactory.IsPathProperty(p)).Cast<MemberInfo>()
				.Concat(type.GetFields(flags))
				.Where(m => !m.IsDefined(typeof(MapIgnoreAttribute), true));
			foreach (var m in members)
			{
				_members[m.Name] = m;
				var mf = (MapFieldAttribute)Attribute.GetCustomAttributes(m, typeof(MapFieldAttribute), true).FirstOrDefault();
				if (mf != null && !_members.ContainsKey(mf.MapName))
					_members[mf.MapName] = m;
			}
			// a read-only member that a class-level MapField names (MapField("Type", "SpType")) is read under the field name
			foreach (MapFieldAttribute mf in Attribute.GetCustomAttributes(TypeBuilder.TypeFactory.GetOriginalType(type), typeof(MapFieldAttribute), true))
			{
				var p = mf.OrigName == null || mf.OrigName.Contains(".") ? null : type.GetProperty(mf.OrigName, flags);
				if (p != null && p.CanRead && !p.CanWrite && !_members.ContainsKey(mf.MapName))
					_members[mf.MapName] = p;
			}
		}

		public TypeAccessor TypeAccessor { get; private set; }

		/// <summary>The value of a member, or of a member of a nested object by a dotted path ("Category.Name").</summary>
		public object GetValue(object o, string name)
		{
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
				// a nested object (e.g. the category read by its Id) fills the dest's own one where that is of a derived type
				var cur = v == null || v is string || v.GetType().IsValueType ? null : d is PropertyInfo ? ((PropertyInfo)d).GetValue(dest, null) : ((FieldInfo)d).GetValue(dest);
				if (cur != null && cur.GetType() != v.GetType() && TypeBuilder.TypeFactory.GetOriginalType(v.GetType()).IsInstanceOfType(cur))
				{
					Map.GetObjectMapper(v.GetType()).CopyTo(v, cur);
					continue;
				}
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
