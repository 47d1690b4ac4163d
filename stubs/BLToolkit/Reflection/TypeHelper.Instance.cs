// Stand-in for BLToolkit (not served by any registry): a TypeHelper made for one type, written from its callers.
using System;
using System.Reflection;

namespace BLToolkit.Reflection
{
	public partial class TypeHelper
	{
		public TypeHelper(Type type)
		{
			Type = type;
		}

		public Type Type { get; private set; }

		/// <summary>The public instance method with exactly these parameter types, or null.</summary>
		public MethodInfo GetMethod(string methodName, params Type[] types)
		{
			return Type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public, null, types, null);
		}
	}
}
