// Stand-in for BLToolkit (not served by any registry): member mappers, written from their callers.
// A [MemberMapper(typeof(X))] member is read and written through X: GetValue gives the column value of the member,
// SetValue stores a column value into it.
using System;
using System.Collections.Generic;
using System.Linq;

using BLToolkit.Reflection;

namespace BLToolkit.Mapping
{
	public class MemberMapper
	{
		public MapMemberInfo  MapMemberInfo  { get; private set; }
		public MemberAccessor MemberAccessor { get { return MapMemberInfo.MemberAccessor; } }
		public MappingSchema  MappingSchema  { get { return MapMemberInfo.MappingSchema; } }
		public string         Name           { get { return MapMemberInfo.Name; } }
		public string         MemberName     { get { return MapMemberInfo.MemberName; } }

		public virtual void Init(MapMemberInfo mapMemberInfo)
		{
			MapMemberInfo = mapMemberInfo;
		}

		public virtual object GetValue(object o)
		{
			return MemberAccessor.GetValue(o);
		}

		public virtual void SetValue(object o, object value)
		{
			MemberAccessor.SetValue(o, value);
		}
	}

	/// <summary>What a member mapper knows of its member.</summary>
	public class MapMemberInfo
	{
		public MemberAccessor MemberAccessor  { get; set; }
		public Type           Type            { get; set; }
		public MappingSchema  MappingSchema   { get; set; }
		public Reflection.Extension.MemberExtension MemberExtension { get; set; }
		public string         Name            { get; set; }
		public string         MemberName      { get; set; }
		public string         Storage         { get; set; }
		public bool           IsInheritanceDiscriminator { get; set; }
		public bool           Trimmable       { get; set; }
		public bool           SqlIgnore       { get; set; }
		public object         DefaultValue    { get; set; }
		public bool           Nullable        { get; set; }
		public object         NullValue       { get; set; }
		public System.Data.DbType DbType      { get; set; }
		public bool           IsDbTypeSet     { get; set; }
		public int            DbSize          { get; set; }
		public bool           IsDbSizeSet     { get; set; }
	}

	/// <summary>Key members (field or member names) of a result set.</summary>
	public class MapIndex
	{
		public MapIndex(params string[] names)
		{
			Fields = names.SelectMany(n => n.Split(',')).Select(n => n.Trim()).ToArray();
		}

		public string[] Fields { get; private set; }

		internal string GetKey(object o)
		{
			var om = Map.GetObjectMapper(o.GetType());
			return string.Join("\u0001", Fields.Select(f => System.Convert.ToString(om.GetValue(o, f), System.Globalization.CultureInfo.InvariantCulture)));
		}
	}

	/// <summary>A list of objects of one type and the relations to other result sets (see MappingSchema.MapResultSets).</summary>
	public class MapResultSet
	{
		readonly List<MapRelation> _relations = new List<MapRelation>();

		public MapResultSet(Type objectType, System.Collections.IList list)
		{
			ObjectType = objectType;
			List       = list;
		}

		public Type                     ObjectType { get; private set; }
		public System.Collections.IList List       { get; private set; }

		internal IEnumerable<MapRelation> Relations
		{
			get { return _relations; }
		}

		public void AddRelation(MapResultSet slaveResultSet, MapIndex slaveIndex, MapIndex masterIndex, string containerName)
		{
			_relations.Add(new MapRelation { SlaveResultSet = slaveResultSet, SlaveIndex = slaveIndex, MasterIndex = masterIndex, ContainerName = containerName });
		}
	}

	sealed class MapRelation
	{
		public MapResultSet SlaveResultSet;
		public MapIndex     SlaveIndex;
		public MapIndex     MasterIndex;
		public string       ContainerName;
	}

	/// <summary>The primary key of a type from [PrimaryKey] (its order).</summary>
	public class MetadataProvider
	{
		public int GetPrimaryKeyOrder(Type type, Reflection.Extension.TypeExtension typeExt, MemberAccessor member, out bool isSet)
		{
			var pk = member.GetAttribute<DataAccess.PrimaryKeyAttribute>();
			isSet = pk != null;
			return pk != null ? pk.Order : -1;
		}
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class MemberMapperAttribute : Attribute
	{
		public MemberMapperAttribute(Type memberMapperType)
		{
			MemberMapperType = memberMapperType;
		}

		public Type MemberMapperType { get; private set; }
	}
}
