// Stand-in for BLToolkit (not served by any registry): the run-time type builder, written from its callers.
// For a class that TypeAccessor must instantiate it emits (Reflection.Emit) one public subclass that implements the
// abstract methods and runs the interceptors (BLToolkit.Aspects.InterceptorAttribute) of abstract and virtual methods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using BLToolkit.Aspects;

namespace BLToolkit.TypeBuilder
{
	[Serializable]
	public class TypeBuilderException : Exception
	{
		public TypeBuilderException(string message) : base(message) { }
	}

	public static class TypeFactory
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly ModuleBuilder           _module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("BLToolkit.Generated"), AssemblyBuilderAccess.Run).DefineDynamicModule("BLToolkit.Generated");
		static readonly Dictionary<Type, Type>  _impl   = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, Type>  _orig   = new Dictionary<Type, Type>();

		static InterceptorAttribute[] Interceptors(MethodInfo m)
		{
			return Attribute.GetCustomAttributes(m, typeof(InterceptorAttribute), true).Cast<InterceptorAttribute>().ToArray();
		}

		static bool Overridable(MethodInfo m)
		{
			return m.IsVirtual && !m.IsFinal && (m.IsPublic || m.IsFamily || m.IsFamilyOrAssembly);
		}

		static MethodInfo[] MethodsToBuild(Type type)
		{
			return type.GetMethods(All).Where(m => m.IsAbstract || Overridable(m) && Interceptors(m).Length > 0).ToArray();
		}

		/// <summary>The generated class for a type that has abstract or intercepted methods, the type itself otherwise.</summary>
		public static Type GetType(Type type)
		{
			lock (_impl)
			{
				Type impl;
				if (_impl.TryGetValue(type, out impl))
					return impl;
				impl = _orig.ContainsKey(type) || type.IsSealed || !type.IsClass || MethodsToBuild(type).Length == 0 ? type : Build(type);
				_impl.Add(type, impl);
				if (impl != type)
					_orig.Add(impl, type);
				return impl;
			}
		}

		/// <summary>The type a generated class was built from; the type itself otherwise.</summary>
		public static Type GetOriginalType(Type type)
		{
			lock (_impl)
			{
				Type orig;
				return _orig.TryGetValue(type, out orig) ? orig : type;
			}
		}

		static Type Build(Type baseType)
		{
			if (!baseType.IsPublic && !baseType.IsNestedPublic)
				throw new TypeBuilderException(string.Format("Type '{0}' must be public to be built.", baseType.FullName));

			var tb = _module.DefineType("BLToolkit.Generated." + baseType.FullName.Replace('+', '.'),
				TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.BeforeFieldInit, baseType);

			foreach (var ctor in baseType.GetConstructors(All).Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
			{
				var ps = ctor.GetParameters().Select(p => p.ParameterType).ToArray();
				var il = tb.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, ps).GetILGenerator();
				for (var i = 0; i <= ps.Length; i++)
					il.Emit(OpCodes.Ldarg, i);
				il.Emit(OpCodes.Call, ctor);
				il.Emit(OpCodes.Ret);
			}

			var baseCalls = new List<KeyValuePair<InterceptedMethod, string>>();

			foreach (var m in MethodsToBuild(baseType))
			{
				var ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
				if (m.IsGenericMethodDefinition || ps.Any(p => p.IsByRef) || m.IsAbstract && m.IsSpecialName)
					throw new TypeBuilderException(string.Format("{0}.{1}: generic methods, ref/out parameters and abstract properties are not built.", baseType.FullName, m.Name));

				var mb = tb.DefineMethod(m.Name, (m.IsPublic ? MethodAttributes.Public : MethodAttributes.Family) | MethodAttributes.Virtual | MethodAttributes.HideBySig,
					m.ReturnType, ps);
				var il = mb.GetILGenerator();
				var interceptors = Interceptors(m);

				if (interceptors.Length == 0)
				{
					// an abstract method without aspects returns the default value
					if (m.ReturnType != typeof(void))
					{
						var result = il.DeclareLocal(m.ReturnType);
						il.Emit(OpCodes.Ldloca, result);
						il.Emit(OpCodes.Initobj, m.ReturnType);
						il.Emit(OpCodes.Ldloc, result);
					}
				}
				else
				{
					InterceptedMethod im;
					var id = InterceptedMethod.Register(m, interceptors, out im);

					if (!m.IsAbstract)
					{
						// a private method that calls the base implementation non-virtually
						var name = "<base>" + m.Name + "_" + id;
						var bil  = tb.DefineMethod(name, MethodAttributes.Private | MethodAttributes.HideBySig, m.ReturnType, ps).GetILGenerator();
						for (var i = 0; i <= ps.Length; i++)
							bil.Emit(OpCodes.Ldarg, i);
						bil.Emit(OpCodes.Call, m);
						bil.Emit(OpCodes.Ret);
						baseCalls.Add(new KeyValuePair<InterceptedMethod, string>(im, name));
					}

					// InterceptedMethod.Invoke(id, this, new object[] { args })
					il.Emit(OpCodes.Ldc_I4, id);
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldc_I4, ps.Length);
					il.Emit(OpCodes.Newarr, typeof(object));
					for (var i = 0; i < ps.Length; i++)
					{
						il.Emit(OpCodes.Dup);
						il.Emit(OpCodes.Ldc_I4, i);
						il.Emit(OpCodes.Ldarg, i + 1);
						if (ps[i].IsValueType || ps[i].IsGenericParameter)
							il.Emit(OpCodes.Box, ps[i]);
						il.Emit(OpCodes.Stelem_Ref);
					}
					il.Emit(OpCodes.Call, typeof(InterceptedMethod).GetMethod("Invoke", BindingFlags.Public | BindingFlags.Static));
					if (m.ReturnType == typeof(void))
						il.Emit(OpCodes.Pop);
					else
						il.Emit(OpCodes.Unbox_Any, m.ReturnType);
				}
				il.Emit(OpCodes.Ret);
				tb.DefineMethodOverride(mb, m);
			}

			var type = tb.CreateTypeInfo().AsType();
			foreach (var bc in baseCalls)
				bc.Key.BaseCall = type.GetMethod(bc.Value, BindingFlags.Instance | BindingFlags.NonPublic);
			return type;
		}
	}
}
