// Stand-in for BLToolkit (not served by any registry): DbManager, written from its callers. It is a linq2db
// DataConnection to PostgreSQL (Npgsql) that maps the BLToolkit attributes (BLToolkit.Mapping.MappingSchema).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using BLToolkit.Mapping;
using BLToolkit.Reflection;

using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Internal.Expressions;
using LinqToDB.Interceptors;

namespace BLToolkit.Data
{
	public partial class DbManager : DataConnection
	{
		static readonly object _sync = new object();
		static string          _connectionString;
		static DataOptions     _options;

		public DbManager() : base(Options)
		{
		}

		/// <summary>Sets the connection string of every DbManager created from now on.</summary>
		public static void AddConnectionString(string connectionString)
		{
			if (connectionString == null)
				throw new ArgumentNullException("connectionString");
			lock (_sync)
			{
				_connectionString = connectionString;
				_options          = null;
			}
		}

		internal static DataOptions Options
		{
			get
			{
				lock (_sync)
				{
					if (_connectionString == null)
						throw new InvalidOperationException("DbManager: no connection string (DbManager.AddConnectionString).");
					return _options ?? (_options = OptionsFor(_connectionString));
				}
			}
		}

		public new Mapping.MappingSchema MappingSchema
		{
			get { return Mapping.MappingSchema.Default; }
		}

		static readonly Dictionary<Type, Func<IDataContext, object>> _tables = new Dictionary<Type, Func<IDataContext, object>>();

		/// <summary>The table of T; for an abstract T the table of the class TypeAccessor builds for it (ITable is covariant),
		/// unless T maps the classes of its rows (InheritanceMapping).</summary>
		public ITable<T> GetTable<T>() where T : class
		{
			return GetTable<T>(this);
		}

		internal static ITable<T> GetTable<T>(IDataContext context) where T : class
		{
			var type = TypeBuilder.TypeFactory.GetType(typeof(T));
			if (type == typeof(T) || typeof(T).IsDefined(typeof(InheritanceMappingAttribute), false))
				return DataExtensions.GetTable<T>(context);

			Func<IDataContext, object> f;
			lock (_tables)
				if (!_tables.TryGetValue(type, out f))
					_tables.Add(type, f = (Func<IDataContext, object>)Delegate.CreateDelegate(typeof(Func<IDataContext, object>),
						typeof(DataExtensions).GetMethod("GetTable", new[] { typeof(IDataContext) }).MakeGenericMethod(type)));
			return (ITable<T>)f(context);
		}

		/// <summary>Inserts the object into the table of its own (run-time) type, with all of that type's columns.</summary>
		public int Insert<T>(T obj) where T : class
		{
			if (obj.GetType() != typeof(T))
				return (int)RuntimeTypeCall("Insert", obj);
			return DataExtensions.Insert(this, obj);
		}

		public object InsertWithIdentity<T>(T obj) where T : class
		{
			if (obj.GetType() != typeof(T))
				return RuntimeTypeCall("InsertWithIdentity", obj);
			return DataExtensions.InsertWithIdentity(this, obj);
		}

		object RuntimeTypeCall(string name, object obj)
		{
			try
			{
				return typeof(DbManager).GetMethods().Single(m => m.Name == name && m.IsGenericMethodDefinition)
					.MakeGenericMethod(obj.GetType()).Invoke(this, new[] { obj });
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}

	/// <summary>An object of an abstract type that a row fills (the nested Place of a MasterTransaction, "Place.Id") is
	/// built as the class TypeAccessor builds for that type.</summary>
	sealed class AbstractTypeInterceptor : LinqToDB.Internal.Interceptors.EntityBindingInterceptor
	{
		public override SqlGenericConstructorExpression ConvertConstructorExpression(SqlGenericConstructorExpression e)
		{
			var type = e.ObjectType.IsAbstract && !e.ObjectType.IsDefined(typeof(InheritanceMappingAttribute), false) ? TypeBuilder.TypeFactory.GetType(e.ObjectType) : e.ObjectType;
			return type == e.ObjectType ? e : new SqlGenericConstructorExpression(e.ConstructType, type, e.Parameters, e.Assignments, e.MappingSchema, e.ConstructionRoot);
		}
	}

	/// <summary>A query reads the key of a nested object mapped by a class-level MapField("TargetGoodId", "Good.Id")
	/// (t.Good.Id) from the column, through the generated class's path property ($TargetGoodId), not by joining the
	/// table of the object (Good is any Stock, which has no table of its own). The owner is abstract, so its objects are
	/// all of the generated class.</summary>
	sealed class PathKeyInterceptor : ExpressionVisitor, IQueryExpressionInterceptor
	{
		public Expression ProcessExpression(Expression expression, QueryExpressionArgs args)
		{
			return Visit(expression);
		}

		protected override Expression VisitMember(MemberExpression node)
		{
			var nested = node.Expression as MemberExpression;
			if (nested != null && nested.Expression != null && nested.Expression.Type.IsAbstract && !IsValue(nested.Expression))
			{
				var owner = nested.Expression.Type;
				var mf    = TypeBuilder.TypeFactory.PathMapFields(owner).FirstOrDefault(a => a.OrigName == nested.Member.Name + "." + node.Member.Name);
				var path  = mf == null ? null : TypeBuilder.TypeFactory.GetType(owner).GetProperty(TypeBuilder.TypeFactory.PathPropertyPrefix + mf.MapName);
				if (path != null && path.PropertyType == node.Type)
					return Expression.Property(Expression.Convert(Visit(nested.Expression), path.DeclaringType), path);
			}
			return base.VisitMember(node);
		}

		/// <summary>A value the query takes as a parameter (a captured inventory's StockCategory.Id), read as it is.</summary>
		internal static bool IsValue(Expression e)
		{
			while (e is MemberExpression)
				e = ((MemberExpression)e).Expression;
			return e == null || e is ConstantExpression;
		}
	}

	/// <summary>Hands each object read from the database to its type's [ObjectFactory], which may replace it by an object
	/// of a derived type (filled with the same values).</summary>
	sealed class ObjectFactoryInterceptor : EntityServiceInterceptor
	{
		static readonly Dictionary<Type, ObjectFactoryAttribute> _factories = new Dictionary<Type, ObjectFactoryAttribute>();

		public override object EntityCreated(EntityCreatedEventData eventData, object entity)
		{
			return Create(entity, entity.GetType());
		}

		/// <summary>The object of the type the factory picks, if it is a resultType (a query reading into an abstract
		/// base, as ExecuteList does, takes any derived type; a LINQ query only the type it reads).</summary>
		internal static object Create(object entity, Type resultType)
		{
			var type = entity.GetType();
			ObjectFactoryAttribute attr;
			lock (_factories)
				if (!_factories.TryGetValue(type, out attr))
					_factories.Add(type, attr = (ObjectFactoryAttribute)Attribute.GetCustomAttribute(type, typeof(ObjectFactoryAttribute), true));
			if (attr == null)
			{
				var editable = entity as EditableObjects.EditableObject;
				if (editable != null)
					editable.AcceptChanges();
				return entity;
			}

			var mapper = Map.GetObjectMapper(type);
			var obj    = attr.ObjectFactory.CreateInstance(mapper.TypeAccessor, new InitContext { DataSource = mapper, SourceObject = entity, ObjectMapper = mapper, MappingSchema = Mapping.MappingSchema.Default });
			if (obj == null || obj.GetType() == type || !resultType.IsInstanceOfType(obj))
			{
				var loaded = entity as EditableObjects.EditableObject;
				if (loaded != null)
					loaded.AcceptChanges();
				return entity;
			}

			mapper.CopyTo(entity, obj);
			var e = obj as EditableObjects.EditableObject;
			if (e != null)
				e.AcceptChanges();
			return obj;
		}
	}
}
