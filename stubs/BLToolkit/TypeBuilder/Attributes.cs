// Stand-in for BLToolkit (not served by any registry): the type builder's attributes, written from their callers.
using System;

namespace BLToolkit.TypeBuilder
{
	/// <summary>The initial value of an abstract property (or the arguments of the constructor of its object).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ParameterAttribute : Attribute
	{
		public ParameterAttribute(params object[] parameters)
		{
			Parameters = parameters ?? new object[] { null };
		}

		public object[] Parameters { get; private set; }
	}

	/// <summary>The generated class leaves this reference-typed abstract property null.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class NoInstanceAttribute : Attribute
	{
	}

	/// <summary>The class whose object holds the value of an abstract property (its Value).</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class InstanceTypeAttribute : Attribute
	{
		public InstanceTypeAttribute(Type instanceType)
		{
			InstanceType = instanceType;
		}

		public Type InstanceType { get; private set; }
	}

	/// <summary>InstanceType for every abstract property of the given type in the class.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class GlobalInstanceTypeAttribute : Attribute
	{
		public GlobalInstanceTypeAttribute(Type propertyType, Type instanceType)
		{
			PropertyType = propertyType;
			InstanceType = instanceType;
		}

		public Type PropertyType { get; private set; }
		public Type InstanceType { get; private set; }
	}
}
