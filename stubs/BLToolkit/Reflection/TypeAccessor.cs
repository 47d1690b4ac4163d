// Stand-in for BLToolkit (not served by any registry): TypeAccessor and object factories, written from their callers.
// TypeAccessor creates the objects of a type, through the class that TypeFactory builds for abstract or intercepted types.
using System;
using System.Collections.Generic;
using System.Reflection;

using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

namespace BLToolkit.Reflection
{
	public partial class TypeAccessor
	{
		static readonly Dictionary<Type, TypeAccessor> _accessors = new Dictionary<Type, TypeAccessor>();

		TypeAccessor(Type originalType)
		{
			OriginalType = originalType;
		}

		/// <summary>The type the accessor was asked for (not the generated one).</summary>
		public Type OriginalType { get; private set; }

		/// <summary>The type whose objects are created: the generated one for abstract or intercepted types.</summary>
		public Type Type { get { return TypeFactory.GetType(OriginalType); } }

		public static TypeAccessor GetAccessor(Type type)
		{
			type = TypeFactory.GetOriginalType(type);
			lock (_accessors)
			{
				TypeAccessor ta;
				if (!_accessors.TryGetValue(type, out ta))
					_accessors.Add(type, ta = new TypeAccessor(type));
				return ta;
			}
		}

		public virtual object CreateInstance()
		{
			return Activator.CreateInstance(Type, true);
		}

		public virtual object CreateInstance(InitContext context)
		{
			return CreateInstance();
		}

		public static object CreateInstance(Type type)
		{
			return GetAccessor(type).CreateInstance();
		}

		public static T CreateInstance<T>()
		{
			return (T)GetAccessor(typeof(T)).CreateInstance();
		}

		public static T CreateInstanceEx<T>()
		{
			return CreateInstance<T>();
		}

		public static object CreateInstanceEx(Type type)
		{
			return GetAccessor(type).CreateInstance();
		}

		/// <summary>The accessor of a public property or field of the type.</summary>
		public MemberAccessor this[string memberName]
		{
			get
			{
				var m = (MemberInfo)OriginalType.GetProperty(memberName) ?? OriginalType.GetField(memberName);
				return m == null ? null : new MemberAccessor(this, m);
			}
		}
	}

	public static class TypeAccessor<T>
	{
		public static Type Type
		{
			get { return TypeAccessor.GetAccessor(typeof(T)).Type; }
		}

		public static T CreateInstance()
		{
			return TypeAccessor.CreateInstance<T>();
		}

		public static T CreateInstanceEx()
		{
			return TypeAccessor.CreateInstance<T>();
		}
	}

	/// <summary>Reads and writes one property or field.</summary>
	public partial class MemberAccessor
	{
		public MemberAccessor(TypeAccessor typeAccessor, MemberInfo memberInfo)
		{
			TypeAccessor = typeAccessor;
			MemberInfo   = memberInfo;
		}

		public TypeAccessor TypeAccessor { get; private set; }
		public MemberInfo   MemberInfo   { get; private set; }
		public string       Name         { get { return MemberInfo.Name; } }

		public Type Type
		{
			get { return MemberInfo is PropertyInfo ? ((PropertyInfo)MemberInfo).PropertyType : ((FieldInfo)MemberInfo).FieldType; }
		}

		public virtual object GetValue(object o)
		{
			return MemberInfo is PropertyInfo ? ((PropertyInfo)MemberInfo).GetValue(o, null) : ((FieldInfo)MemberInfo).GetValue(o);
		}

		public virtual void SetValue(object o, object value)
		{
			if (MemberInfo is PropertyInfo) ((PropertyInfo)MemberInfo).SetValue(o, value, null);
			else                            ((FieldInfo)MemberInfo).SetValue(o, value);
		}

		public T GetAttribute<T>() where T : Attribute
		{
			return (T)Attribute.GetCustomAttribute(MemberInfo, typeof(T), true);
		}
	}

	public partial class TypeHelper
	{
		public static bool IsSameOrParent(Type parent, Type child)
		{
			return parent.IsAssignableFrom(child);
		}

		/// <summary>The item type of a list: its generic argument, or the type of its first item, or object.</summary>
		public static Type GetListItemType(object list)
		{
			foreach (var i in list.GetType().GetInterfaces())
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
					return i.GetGenericArguments()[0];
			var l = list as System.Collections.IList;
			return l != null && l.Count > 0 && l[0] != null ? l[0].GetType() : typeof(object);
		}
	}

	/// <summary>XmlInclude of the class that TypeAccessor builds for an abstract type.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Method, AllowMultiple = true)]
	public class XmlIncludeAbstractAttribute : System.Xml.Serialization.XmlIncludeAttribute
	{
		public XmlIncludeAbstractAttribute(Type type) : base(TypeAccessor.GetAccessor(type).Type)
		{
		}
	}

	/// <summary>What an object factory gets when a row is materialized: the source of the values and the mapper of the type.</summary>
	public class InitContext
	{
		public IMapDataSource DataSource   { get; set; }
		public object         SourceObject { get; set; }
		public ObjectMapper   ObjectMapper { get; set; }
		public MappingSchema  MappingSchema { get; set; }
		/// <summary>The row comes from a LINQ query (linq2db); false for rows handed to an object factory.</summary>
		public bool           IsLinqSource  { get; set; }
		public object[]       Parameters    { get; set; }
		/// <summary>The object whose member is being created (null for a row object).</summary>
		public object         Parent        { get; set; }
		/// <summary>The object being initialized is the destination of the mapping.</summary>
		public bool           IsDestination { get; set; }
	}

	public interface IObjectFactory
	{
		object CreateInstance(TypeAccessor typeAccessor, InitContext context);
	}

	/// <summary>Names the factory that decides which object a row of this type becomes.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class ObjectFactoryAttribute : Attribute
	{
		public ObjectFactoryAttribute(Type type)
		{
			ObjectFactory = (IObjectFactory)Activator.CreateInstance(type, true);
		}

		public IObjectFactory ObjectFactory { get; private set; }
	}
}
