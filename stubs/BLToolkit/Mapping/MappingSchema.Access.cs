// Stand-in for BLToolkit (not served by any registry): mapping members that the data accessors (006) use, written from
// their callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BLToolkit.Mapping
{
	public partial class MappingSchema
	{
		/// <summary>The value that stands for "no value" in an int member.</summary>
		public int DefaultInt32NullValue
		{
			get { return 0; }
		}

		/// <summary>Copies the members of the source into the members of the same names of the destination.</summary>
		public object MapObjectToObject(object sourceObject, object destObject, params object[] parameters)
		{
			Map.ObjectToObject(sourceObject, destObject);
			return destObject;
		}

		public T MapDictionaryToObject<T>(System.Collections.IDictionary sourceDictionary, params object[] parameters)
		{
			var obj = (T)Reflection.TypeAccessor.CreateInstance(typeof(T));
			var ta  = Reflection.TypeAccessor.GetAccessor(typeof(T));
			foreach (System.Collections.DictionaryEntry p in sourceDictionary)
			{
				var m = ta[p.Key.ToString()];
				if (m != null)
					m.SetValue(obj, p.Value is DBNull ? null : p.Value);
			}
			return obj;
		}

		public void MapResultSets(params MapResultSet[] resultSets)
		{
			MapResultSetList(resultSets);
		}
	}

	public static partial class Map
	{
		public static void ResultSets(params MapResultSet[] resultSets)
		{
			MappingSchema.Default.MapResultSets(resultSets);
		}
	}

	public partial class MapResultSet
	{
		public void AddRelation(MapResultSet slaveResultSet, string slaveIndex, string masterIndex, string containerName)
		{
			AddRelation(slaveResultSet, new MapIndex(slaveIndex), new MapIndex(masterIndex), containerName);
		}
	}

	public partial class ObjectMapper
	{
		/// <summary>The column names of the type.</summary>
		public string[] FieldNames
		{
			get { return Columns.Select(c => c.Name).ToArray(); }
		}
	}

	public partial class MapMemberInfo
	{
		/// <summary>The accessor of a nested member (none in the replacement: MemberAccessor is used).</summary>
		public Reflection.MemberAccessor ComplexMemberAccessor
		{
			get { return null; }
		}
	}
}

namespace BLToolkit.Reflection
{
	public partial class TypeHelper
	{
		public static T GetFirstAttribute<T>(Type type) where T : Attribute
		{
			// as BLToolkit: the type's, its bases' and then its interfaces' (Uploadable of ICategory)
			return (T)Attribute.GetCustomAttribute(type, typeof(T), true)
				?? type.GetInterfaces().Select(i => (T)Attribute.GetCustomAttribute(i, typeof(T), true)).FirstOrDefault(a => a != null);
		}
	}
}
