// Stand-in for BLToolkit (not served by any registry): the members of Map, MappingSchema and ObjectMapper that the
// entities' object factories and copy methods use, written from their callers. An ObjectMapper is the data source
// an object factory reads (by column name) when the stub's materialization interceptor hands it a row object.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BLToolkit.Reflection;

namespace BLToolkit.Mapping
{
	public static partial class Map
	{
		public static T CreateInstance<T>()
		{
			return TypeAccessor.CreateInstance<T>();
		}

		public static object CreateInstance(Type type)
		{
			return TypeAccessor.GetAccessor(type).CreateInstance();
		}

		/// <summary>Copies the mapped scalar members of source to the members of the same name of dest.</summary>
		public static void ObjectToObject(object source, object dest)
		{
			if (source == null || dest == null)
				return;
			GetObjectMapper(source.GetType()).CopyScalarsTo(source, dest);
			// and the columns of nested objects that both map alike (MapField("SuperAccountId", "Owner.Id")), as BLToolkit maps by field
			var destPaths = TypeBuilder.TypeFactory.PathMapFields(TypeBuilder.TypeFactory.GetOriginalType(dest.GetType()));
			// (a key the source does not hold, 0 or null, is not copied onto an object the destination may share)
			foreach (var mf in TypeBuilder.TypeFactory.PathMapFields(TypeBuilder.TypeFactory.GetOriginalType(source.GetType())))
			{
				var v = TypeBuilder.TypeFactory.GetPathValue<object>(source, mf.OrigName);
				if (v != null && !Equals(v, 0) && destPaths.Any(d => d.MapName == mf.MapName && d.OrigName == mf.OrigName))
					TypeBuilder.TypeFactory.SetPathValue(dest, mf.OrigName, v);
			}
		}
	}

	public partial class MappingSchema
	{
		public ObjectMapper GetObjectMapper(Type type)
		{
			return Map.GetObjectMapper(type);
		}

		/// <summary>Converts a value (an enum from its number and back).</summary>
		public TTo ConvertTo<TTo, TFrom>(TFrom value)
		{
			var to = Nullable.GetUnderlyingType(typeof(TTo)) ?? typeof(TTo);
			if (to.IsEnum)
				return (TTo)Enum.ToObject(to, value);
			return (TTo)System.Convert.ChangeType(value, to);
		}
	}

	public partial class ObjectMapper
	{
		static readonly List<Type> _noInheritance = new List<Type>();
		List<string> _names;

		/// <summary>The inheritance mapping of the type for LINQ (the replacement maps subtypes through object factories).</summary>
		public List<Type> InheritanceMapping
		{
			get { return _noInheritance; }
		}

		List<string> Names
		{
			get { return _names ?? (_names = _members.Keys.ToList()); }
		}

		public int Count
		{
			get { return Names.Count; }
		}

		public string GetName(int index)
		{
			return Names[index];
		}

		public int GetOrdinal(string name)
		{
			// -1 for a member the type has not (TransactionUpdate reads it so)
			return Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
		}

		public int GetInt32(object o, int index)
		{
			return System.Convert.ToInt32(GetValue(o, Names[index]));
		}

		public byte GetByte(object o, int index)
		{
			return System.Convert.ToByte(GetValue(o, Names[index]));
		}

		internal void CopyScalarsTo(object source, object dest)
		{
			var destMapper = Map.GetObjectMapper(dest.GetType());
			foreach (var m in _members.Where(p => p.Key == p.Value.Name).Select(p => p.Value))
			{
				var type = m is PropertyInfo ? ((PropertyInfo)m).PropertyType : ((FieldInfo)m).FieldType;
				type = Nullable.GetUnderlyingType(type) ?? type;
				if (!(type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
					|| type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[])))
					continue;
				MemberInfo d;
				if (!destMapper._members.TryGetValue(m.Name, out d) || d.Name != m.Name)
					continue;
				var v = m is PropertyInfo ? ((PropertyInfo)m).GetValue(source, null) : ((FieldInfo)m).GetValue(source);
				if (d is PropertyInfo) ((PropertyInfo)d).SetValue(dest, v, null);
				else                   ((FieldInfo)d).SetValue(dest, v);
			}
		}
	}
}
