// Stand-in for BLToolkit (not served by any registry): result-set linking (MapResultSet, MappingSchema.MapResultSets) and
// the ObjectMapper members that 004's RelationsHelper builds its member mappers with, written from their callers.
// MapResultSets puts into each master object's container member (a list or a single object) the slave objects whose
// slave index values equal the master's index values; an editable list so filled has no changes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using BLToolkit.Reflection;
using BLToolkit.Reflection.Extension;

namespace BLToolkit.Mapping
{
	public partial class MapResultSet
	{
		internal readonly List<Tuple<MapResultSet, MapIndex, MapIndex, string>> Relations = new List<Tuple<MapResultSet, MapIndex, MapIndex, string>>();

		public MapResultSet(Type objectType, IList list)
		{
			ObjectType = objectType;
			List       = list;
		}

		public Type  ObjectType { get; private set; }
		public IList List       { get; private set; }

		public void AddRelation(MapResultSet slaveResultSet, MapIndex slaveIndex, MapIndex masterIndex, string containerName)
		{
			Relations.Add(Tuple.Create(slaveResultSet, slaveIndex, masterIndex, containerName));
		}

		internal static string Key(object o, MapIndex index)
		{
			var om = Map.GetObjectMapper(o.GetType());
			return string.Join("\u0001", index.Fields.Select(f =>
			{
				var mm = om[f.Name];
				var v  = mm != null ? mm.GetValue(o) : om.GetValue(o, f.Name);
				return v == null ? "" : (v.GetType().IsEnum ? System.Convert.ToInt64(v) : v).ToString();
			}));
		}
	}

	public partial class MappingSchema
	{
		public ExtensionList Extensions { get; set; } = new ExtensionList();

		void MapResultSetList(MapResultSet[] resultSets)
		{
			var filled = new List<EditableObjects.IEditable>();
			foreach (var master in resultSets)
				foreach (var r in master.Relations)
				{
					var slaves = r.Item1.List.Cast<object>().ToLookup(o => MapResultSet.Key(o, r.Item2));
					foreach (var m in master.List)
					{
						var container = TypeAccessor.GetAccessor(m.GetType())[r.Item4];
						var items     = slaves[MapResultSet.Key(m, r.Item3)];
						if (typeof(IList).IsAssignableFrom(container.Type))
						{
							var list = (IList)container.GetValue(m);
							if (list == null)
								container.SetValue(m, list = (IList)TypeAccessor.CreateInstance(container.Type));
							foreach (var i in items)
								list.Add(i);
							if (list is EditableObjects.IEditable && items.Any())
								filled.Add((EditableObjects.IEditable)list);
						}
						else
						{
							var item = items.FirstOrDefault();
							if (item != null)
								container.SetValue(m, item);
						}
					}
				}
			// a list filled here holds what was read: its items count as loaded, not added (a later save would insert them again)
			foreach (var list in filled)
				list.AcceptChanges();
		}
	}

	public static partial class Map
	{
		public static MappingSchema DefaultSchema
		{
			get { return MappingSchema.Default; }
		}
	}

	public partial class MapMemberInfo
	{
		public MemberAccessor       MemberAccessor { get; set; }
		public Type                 Type           { get; set; }
		public MappingSchema        MappingSchema  { get; set; }
		public object               MemberExtension { get; set; }
		public string               Name           { get; set; }
		public string               MemberName     { get; set; }
		public string               Storage        { get; set; }
		public bool                 IsInheritanceDiscriminator { get; set; }
		public bool                 Trimmable      { get; set; }
		public bool                 SqlIgnore      { get; set; }
		public object               DefaultValue   { get; set; }
		public bool                 Nullable       { get; set; }
		public object               NullValue      { get; set; }
		public System.Data.DbType   DbType         { get; set; }
		public bool                 IsDbTypeSet    { get; set; }
		public int                  DbSize         { get; set; }
		public bool                 IsDbSizeSet    { get; set; }
	}

	public partial class ObjectMapper : IEnumerable
	{
		/// <summary>An uninitialized mapper (Init gives it its type).</summary>
		public ObjectMapper()
		{
		}

		/// <summary>
		/// Init ignores mappingSchema, and MappingSchema always returns MappingSchema.Default;
		/// BLToolkit's ObjectMapper keeps the schema it was initialized with.
		/// </summary>
		public void Init(MappingSchema mappingSchema, Type type)
		{
			TypeAccessor = TypeAccessor.GetAccessor(type);
		}

		public MappingSchema MappingSchema
		{
			get { return MappingSchema.Default; }
		}

		/// <summary>The extension of each member (the replacement has no XML extensions: none, as BLToolkit gives for a member without one).</summary>
		protected NoMemberExtensions Extension
		{
			get { return new NoMemberExtensions(); }
		}

		protected class NoMemberExtensions
		{
			public object this[string memberName] { get { return null; } }
		}

		protected string GetFieldName(MemberAccessor ma)
		{
			var mf = ma.GetAttribute<MapFieldAttribute>();
			return mf != null && mf.MapName != null ? mf.MapName : ma.Name;
		}

		/// <summary>
		/// These getters return fixed values and ignore their argument, where BLToolkit's mapper
		/// reads storage, discriminator, trimming, default and null values from the member's
		/// metadata.
		/// </summary>
		protected string GetFieldStorage(MemberAccessor ma)                 { return null; }
		protected bool   GetInheritanceDiscriminator(MemberAccessor ma)     { return false; }
		protected bool   GetTrimmable(MemberAccessor ma)                    { return false; }
		protected bool   GetSqlIgnore(MemberAccessor ma)                    { return ma.GetAttribute<DataAccess.SqlIgnoreAttribute>() != null; }
		protected object GetDefaultValue(MemberAccessor ma)                 { return null; }
		protected bool   GetNullable(MemberAccessor ma)                     { return ma.GetAttribute<NullableAttribute>() != null; }
		protected object GetNullValue(MemberAccessor ma, bool isNullable)   { return null; }

		protected MemberMapper CreateMemberMapper(MapMemberInfo mapMemberInfo)
		{
			var mm = new MemberMapper();
			mm.Init(mapMemberInfo.MappingSchema ?? MappingSchema.Default, mapMemberInfo.MemberAccessor);
			mm.MapMemberInfo = mapMemberInfo;
			return mm;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return Columns.GetEnumerator();
		}
	}
}

namespace BLToolkit.Reflection
{
	public partial class TypeAccessor : IEnumerable
	{
		/// <summary>The public properties and fields of the type.</summary>
		public IEnumerator GetEnumerator()
		{
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
			return OriginalType.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).Cast<System.Reflection.MemberInfo>()
				.Concat(OriginalType.GetFields(flags)).Select(m => new MemberAccessor(this, m)).GetEnumerator();
		}
	}

	public partial class TypeHelper
	{
		public static bool IsScalar(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
				|| type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]) || type == typeof(DateTimeOffset);
		}
	}
}
