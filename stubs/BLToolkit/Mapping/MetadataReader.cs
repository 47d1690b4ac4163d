// Stand-in for BLToolkit (not served by any registry): turns the BLToolkit mapping attributes (TableName, MapField,
// MapIgnore, PrimaryKey, Identity, Nullable, InheritanceMapping, MemberMapper) into linq2db mapping attributes.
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

			// the classes of the rows of an abstract base's table (built by TypeFactory), named on the base itself
			if (type == src)
				foreach (InheritanceMappingAttribute im in src.GetCustomAttributes(typeof(InheritanceMappingAttribute), false))
					list.Add(new LinqToDB.Mapping.InheritanceMappingAttribute { Code = im.Code, Type = TypeFactory.GetType(im.Type), IsDefault = im.IsDefault });

			// class-level MapField("UserId", "User.Id"): a column of a nested object's member (a plain "Id" renames a member, see ReadMember)
			// (where TypeFactory builds a class for the type, its path properties map them instead, see TypeFactory.Paths.cs)
			foreach (var mf in Attrs<MapFieldAttribute>(src).Where(a => a.OrigName != null && a.OrigName.Contains(".")))
				// (one naming a member the type lacks, as OrderDetail's "TargetStock.Id" beside its own InventoryId, maps nothing)
				if (!src.IsInterface && TypeFactory.GetType(src).GetProperty(TypeFactory.PathPropertyPrefix + mf.MapName) == null
					&& src.GetMember(mf.OrigName.Split('.')[0]).Length > 0)
					list.Add(new ColumnAttribute(mf.MapName, mf.OrigName));

			return list.ToArray();
		}

		static MappingAttribute[] ReadMember(Type type, MemberInfo member)
		{
			var src = TypeFactory.GetOriginalType(type);
			var notColumn = new MappingAttribute[] { new NotColumnAttribute() };

			var path = member as PropertyInfo;
			if (path != null && TypeFactory.IsPathProperty(path))
				return new MappingAttribute[] { new ColumnAttribute(path.Name.Substring(TypeFactory.PathPropertyPrefix.Length)) { CanBeNull = true } };
			var association = TypeFactory.PathMapFields(src).Length == 0 ? null : PathAssociation(TypeFactory.GetType(src), src, member);
			if (association != null)
				return new MappingAttribute[] { association };

			if (Attrs<MapIgnoreAttribute>(member).Any(a => a.Ignore) || member.DeclaringType == typeof(EditableObjects.EditableObject))
				return notColumn;

			var pi = member as PropertyInfo;
			// a read-only member that a class-level MapField names (MapField("Type", "SpType")) is written and queried, not read back
			var readOnly = Attrs<MapFieldAttribute>(src).FirstOrDefault(a => a.OrigName == member.Name);
			if (pi != null && pi.GetSetMethod(true) == null && pi.GetGetMethod(true) != null && readOnly != null)
				return new MappingAttribute[] { new ColumnAttribute(readOnly.MapName) { SkipOnEntityFetch = true, SkipOnUpdate = true } };
			if (pi != null && (pi.GetSetMethod(true) == null || pi.GetGetMethod(true) == null || pi.GetIndexParameters().Length > 0))
				return notColumn;

			var memberType = pi != null ? pi.PropertyType : member is FieldInfo ? ((FieldInfo)member).FieldType : null;
			if (memberType == null)
				return new MappingAttribute[0];

			// a member read and written through its [MemberMapper] is a column of the values the mapper gives
			var memberMapper = Attrs<MemberMapperAttribute>(member).FirstOrDefault();
			if (!IsScalar(memberType) && memberMapper == null)
			{
				// a nested object is mapped by the class-level MapField of its members
				var nested = Attrs<MapFieldAttribute>(src).Any(a => a.OrigName != null && a.OrigName.StartsWith(member.Name + ".", StringComparison.Ordinal));
				return nested ? new MappingAttribute[0] : notColumn;
			}

			// member attributes, or class-level ones naming the member (MapField("SuperAccountId", "Id"), Identity(FieldName = "Id"))
			var mapField = Attrs<MapFieldAttribute>(member).FirstOrDefault()
				?? Attrs<MapFieldAttribute>(src).FirstOrDefault(a => a.OrigName == member.Name);
			var col = new ColumnAttribute { Name = mapField != null ? mapField.MapName : member.Name };
			if (mapField != null && mapField.IsInheritanceDiscriminator && type == src)
				col.IsDiscriminator = true;
			if (Attrs<DataAccess.PrimaryKeyAttribute>(member).Length > 0)
				col.IsPrimaryKey = true;
			if (Attrs<NullableAttribute>(member).Length > 0)
				col.CanBeNull = true;
			var nonUpdatable = Attrs<NonUpdatableAttribute>(member).FirstOrDefault()
				?? Attrs<NonUpdatableAttribute>(src).FirstOrDefault(a => a.FieldName == member.Name);
			if (nonUpdatable != null)
			{
				col.SkipOnInsert = nonUpdatable.OnInsert;
				col.SkipOnUpdate = nonUpdatable.OnUpdate;
			}
			// an identity (also one a derived class names, Identity(FieldName = "Id") over Stock's NonUpdatable(OnInsert = false)) is never written
			if (Attrs<DataAccess.IdentityAttribute>(member).Length > 0 || Attrs<DataAccess.IdentityAttribute>(src).Any(a => a.FieldName == member.Name))
			{
				col.IsIdentity   = true;
				col.SkipOnInsert = true;
				col.SkipOnUpdate = true;
			}

			if (memberMapper != null)
			{
				col.CanBeNull = true;
				return new MappingAttribute[] { col, new ValueConverterAttribute { ValueConverter = MemberMapper.Converter(member, memberMapper.MemberMapperType) } };
			}
			return new MappingAttribute[] { col };
		}

		static readonly MethodInfo _getTable = typeof(LinqToDB.DataExtensions).GetMethod("GetTable", new[] { typeof(LinqToDB.IDataContext) });

		/// <summary>
		/// The member that holds the nested object of a path column (Owner of "Owner.Id") is an association of the generated
		/// class: (t, db) => db.GetTable&lt;generated Owner type&gt;().Where(o => o.Id == t.$SuperAccountId), so queries may use
		/// c.Owner.Name (linq2db joins the table of the object; c.Owner.Id reads the column, see DbManager's PathKeyInterceptor).
		/// </summary>
		static LinqToDB.Mapping.AssociationAttribute PathAssociation(Type type, Type src, MemberInfo member)
		{
			var pi = member as PropertyInfo;
			if (pi == null || !pi.PropertyType.IsClass || pi.PropertyType == typeof(string))
				return null;
			var mf = TypeFactory.PathMapFields(src).FirstOrDefault(a => a.OrigName.StartsWith(member.Name + ".", StringComparison.Ordinal)
				&& a.OrigName.IndexOf('.') == a.OrigName.LastIndexOf('.'));
			var thisKey = mf == null ? null : type.GetProperty(TypeFactory.PathPropertyPrefix + mf.MapName);
			if (thisKey == null)
				return null;

			var otherType = TypeFactory.GetType(pi.PropertyType);
			var otherKey  = otherType.GetProperty(mf.OrigName.Substring(member.Name.Length + 1));
			if (otherKey == null || otherKey.PropertyType != thisKey.PropertyType)
				return null;

			var t  = System.Linq.Expressions.Expression.Parameter(pi.DeclaringType, "t");
			var db = System.Linq.Expressions.Expression.Parameter(typeof(LinqToDB.IDataContext), "db");
			var o  = System.Linq.Expressions.Expression.Parameter(otherType, "o");
			var eq = System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Property(o, otherKey), System.Linq.Expressions.Expression.Property(System.Linq.Expressions.Expression.Convert(t, type), thisKey));
			var table = System.Linq.Expressions.Expression.Call(_getTable.MakeGenericMethod(otherType), db);
			var where = System.Linq.Expressions.Expression.Call(typeof(Queryable), "Where", new[] { otherType }, table,
				System.Linq.Expressions.Expression.Quote(System.Linq.Expressions.Expression.Lambda(eq, o)));
			var func  = typeof(Func<,,>).MakeGenericType(pi.DeclaringType, typeof(LinqToDB.IDataContext), typeof(IQueryable<>).MakeGenericType(pi.PropertyType));
			return new LinqToDB.Mapping.AssociationAttribute { QueryExpression = System.Linq.Expressions.Expression.Lambda(func, where, t, db), CanBeNull = true };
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
