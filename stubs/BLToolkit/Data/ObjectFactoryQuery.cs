// Stand-in for BLToolkit (not served by any registry): [ObjectFactory] on the rows of a LINQ query into an abstract base.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;

using LinqToDB.Interceptors;
using LinqToDB.Mapping;

namespace BLToolkit.Data
{
	/// <summary>A LINQ query of the objects of an abstract type with an [ObjectFactory] (db.GetTable&lt;InventoryBase&gt;()
	/// .Where(...)) gives each row as the type the factory picks for it (an InventoryGroup), which linq2db, reading the
	/// generated class of the base, can't hold: a last step on the client hands the row to the factory. The query reads
	/// too the columns that the derived types of the base's table map beside the base's (Inventory's LastUse), so the
	/// derived object gets all of its values.</summary>
	sealed class ObjectFactoryQueryInterceptor : IQueryExpressionInterceptor
	{
		static readonly Dictionary<Type, ColumnDescriptor[]> _columns = new Dictionary<Type, ColumnDescriptor[]>();

		public Expression ProcessExpression(Expression expression, QueryExpressionArgs args)
		{
			var type = args.Kind != QueryExpressionArgs.ExpressionKind.Query || !expression.Type.IsGenericType ? null
				: expression.Type.GetInterfaces().Concat(new[] { expression.Type }).Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IQueryable<>))
					.Select(i => i.GetGenericArguments()[0]).FirstOrDefault();
			if (type == null || !type.IsAbstract || !type.IsDefined(typeof(ObjectFactoryAttribute), true)
				|| type.IsDefined(typeof(Mapping.InheritanceMappingAttribute), false) || TypeFactory.GetType(type) == type)
				return expression;

			var x      = Expression.Parameter(type, "x");
			var values = DerivedColumns(type).Select(c => Expression.Convert(Expression.Call(typeof(LinqToDB.Sql), "Property", new[] { c.MemberType }, x, Expression.Constant(c.ColumnName)), typeof(object)));
			var create = Expression.Call(typeof(ObjectFactoryQueryInterceptor).GetMethod("Create", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(object), typeof(Type), typeof(object[]) }, null),
				x, Expression.Constant(type), Expression.NewArrayInit(typeof(object), values));
			return Expression.Call(typeof(Queryable), "Select", new[] { type, type }, expression, Expression.Quote(Expression.Lambda(Expression.Convert(create, type), x)));
		}

		/// <summary>The columns that the types derived from the type (of its assembly) map in its table beside its own.</summary>
		static ColumnDescriptor[] DerivedColumns(Type type)
		{
			lock (_columns)
			{
				ColumnDescriptor[] columns;
				if (_columns.TryGetValue(type, out columns))
					return columns;
				var schema = Mapping.MappingSchema.Default;
				var ed     = schema.GetEntityDescriptor(TypeFactory.GetType(type));
				columns = type.Assembly.GetTypes().Where(t => t != type && type.IsAssignableFrom(t) && t.IsClass && !t.IsGenericTypeDefinition)
					.Select(t => schema.GetEntityDescriptor(TypeFactory.GetType(t))).Where(d => d.Name == ed.Name)
					.SelectMany(d => d.Columns).Where(c => c.ValueConverter == null && !c.SkipOnEntityFetch && ed.Columns.All(o => o.ColumnName != c.ColumnName))
					.GroupBy(c => c.ColumnName).Select(g => g.First()).ToArray();
				_columns.Add(type, columns);
				return columns;
			}
		}

		/// <summary>The object of the type the factory picks for the row, filled with the row's columns: the base's (also a
		/// nested object's key, Owner.Id) and those read beside them.</summary>
		static object Create(object entity, Type resultType, object[] values)
		{
			var obj = ObjectFactoryInterceptor.Create(entity, resultType);
			if (obj == entity)
				return obj;
			var schema  = Mapping.MappingSchema.Default;
			var read    = schema.GetEntityDescriptor(entity.GetType()).Columns;
			var columns = DerivedColumns(resultType);
			foreach (var column in schema.GetEntityDescriptor(obj.GetType()).Columns.Where(c => !c.SkipOnEntityFetch))
			{
				var from = read.FirstOrDefault(c => c.ColumnName == column.ColumnName);
				var i    = Array.FindIndex(columns, c => c.ColumnName == column.ColumnName);
				if (from != null)
					column.MemberAccessor.SetValue(obj, from.MemberAccessor.GetValue(entity));
				else if (i >= 0 && column.ValueConverter == null)
					column.MemberAccessor.SetValue(obj, LinqToDB.Common.Converter.ChangeType(values[i], column.MemberType, schema));
			}
			var e = obj as EditableObjects.EditableObject;
			if (e != null)
				e.AcceptChanges();
			return obj;
		}
	}
}
