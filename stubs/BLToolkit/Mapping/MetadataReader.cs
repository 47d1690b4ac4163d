// Stand-in for BLToolkit (not served by any registry): turns the BLToolkit mapping attributes (TableName, MapField,
// MapIgnore, PrimaryKey, Identity, Nullable) into linq2db mapping attributes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using BLToolkit.DataAccess;
using BLToolkit.TypeBuilder;

using LinqToDB.Mapping;
using LinqToDB.Metadata;

namespace BLToolkit.Mapping
{
	public sealed class MetadataReader : IMetadataReader
	{
		readonly ConcurrentDictionary<Type, MappingAttribute[]> _types = new ConcurrentDictionary<Type, MappingAttribute[]>();
		readonly ConcurrentDictionary<Tuple<Type, MemberInfo>, MappingAttribute[]> _members = new ConcurrentDictionary<Tuple<Type, MemberInfo>, MappingAttribute[]>();

		static T[] Attrs<T>(MemberInfo m) where T : Attribute
		{
			return Attribute.GetCustomAttributes(m, typeof(T), true).Cast<T>().ToArray();
		}

		public MappingAttribute[] GetAttributes(Type type)
		{
			return _types.GetOrAdd(type, ReadType);
		}

		public MappingAttribute[] GetAttributes(Type type, MemberInfo member)
		{
			return _members.GetOrAdd(Tuple.Create(type, member), k => ReadMember(k.Item1, k.Item2));
		}

		static MappingAttribute[] ReadType(Type type)
		{
			var src  = TypeFactory.GetOriginalType(type);
			var list = new List<MappingAttribute>();

			var tn = Attrs<TableNameAttribute>(src).FirstOrDefault();
			if (tn != null)
				list.Add(new TableAttribute(tn.Name) { IsColumnAttributeRequired = false });
			else
				// the class name, written unquoted like the names of [TableName] (generated classes: the name of their original)
				list.Add(new TableAttribute(src.IsGenericType ? src.Name.Split('`')[0] : src.Name) { IsColumnAttributeRequired = false });

			// class-level MapField("UserId", "User.Id"): a column of a nested object's member
			foreach (var mf in Attrs<MapFieldAttribute>(src).Where(a => a.OrigName != null))
				list.Add(new ColumnAttribute(mf.MapName, mf.OrigName));

			return list.ToArray();
		}

		static MappingAttribute[] ReadMember(Type type, MemberInfo member)
		{
			var src = TypeFactory.GetOriginalType(type);
			var notColumn = new MappingAttribute[] { new NotColumnAttribute() };

			if (Attrs<MapIgnoreAttribute>(member).Any(a => a.Ignore) || member.DeclaringType == typeof(EditableObjects.EditableObject))
				return notColumn;

			var pi = member as PropertyInfo;
			if (pi != null && (pi.GetSetMethod(true) == null || pi.GetGetMethod(true) == null || pi.GetIndexParameters().Length > 0))
				return notColumn;

			var memberType = pi != null ? pi.PropertyType : member is FieldInfo ? ((FieldInfo)member).FieldType : null;
			if (memberType == null)
				return new MappingAttribute[0];

			if (!IsScalar(memberType))
			{
				// a nested object is mapped by the class-level MapField of its members
				var nested = Attrs<MapFieldAttribute>(src).Any(a => a.OrigName != null && a.OrigName.StartsWith(member.Name + ".", StringComparison.Ordinal));
				return nested ? new MappingAttribute[0] : notColumn;
			}

			var mapField = Attrs<MapFieldAttribute>(member).FirstOrDefault();
			var col = new ColumnAttribute { Name = mapField != null ? mapField.MapName : member.Name };
			if (Attrs<DataAccess.PrimaryKeyAttribute>(member).Length > 0)
				col.IsPrimaryKey = true;
			if (Attrs<DataAccess.IdentityAttribute>(member).Length > 0)
			{
				col.IsIdentity   = true;
				col.SkipOnInsert = true;
				col.SkipOnUpdate = true;
			}
			if (Attrs<NullableAttribute>(member).Length > 0)
				col.CanBeNull = true;
			var nonUpdatable = Attrs<NonUpdatableAttribute>(member).FirstOrDefault();
			if (nonUpdatable != null)
			{
				col.SkipOnInsert = nonUpdatable.OnInsert;
				col.SkipOnUpdate = nonUpdatable.OnUpdate;
			}

			return new MappingAttribute[] { col };
		}

		static bool IsScalar(Type t)
		{
			t = Nullable.GetUnderlyingType(t) ?? t;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)
				|| t == typeof(TimeSpan) || t == typeof(Guid) || t == typeof(byte[]);
		}

		public MemberInfo[] GetDynamicColumns(Type type)
		{
			return new MemberInfo[0];
		}

		public string GetObjectID()
		{
			return "." + typeof(MetadataReader).FullName + ".";
		}
	}
}
