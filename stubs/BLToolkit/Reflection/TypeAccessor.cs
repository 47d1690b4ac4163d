// Stand-in for BLToolkit (not served by any registry): TypeAccessor and object factories, written from their callers.
// TypeAccessor creates the objects of a type, through the class that TypeFactory builds for abstract or intercepted types.
using System;
using System.Collections.Generic;

using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;

namespace BLToolkit.Reflection
{
	public class TypeAccessor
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

		public static T CreateInstance<T>()
		{
			return (T)GetAccessor(typeof(T)).CreateInstance();
		}

		public static T CreateInstanceEx<T>()
		{
			return CreateInstance<T>();
		}
	}

	/// <summary>What an object factory gets when a row is materialized: the source of the values and the mapper of the type.</summary>
	public class InitContext
	{
		public IMapDataSource DataSource   { get; set; }
		public object         SourceObject { get; set; }
		public ObjectMapper   ObjectMapper { get; set; }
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
