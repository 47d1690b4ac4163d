// Stand-in for BLToolkit (not served by any registry): the run-time type builder, written from its callers.
// For a class that TypeAccessor must instantiate it emits (Reflection.Emit) one public subclass that implements the
// abstract methods and runs the interceptors (BLToolkit.Aspects.InterceptorAttribute) of abstract and virtual methods
// (an abstract data accessor method without SqlQuery or SprocName runs the stored procedure its name gives).
// Abstract properties get a backing field; in an EditableObject their setters report changes (OnMemberChanged).
// Each constructor then sets the [Parameter] values and creates the objects of the other reference-typed abstract
// properties (unless [NoInstance]). The subclass keeps the simple name of its type (XML names, default table names).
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

	public static partial class TypeFactory
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly ModuleBuilder           _module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("BLToolkit.Generated"), AssemblyBuilderAccess.Run).DefineDynamicModule("BLToolkit.Generated");
		static readonly Dictionary<Type, Type>  _impl   = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, Type>  _orig   = new Dictionary<Type, Type>();

		static InterceptorAttribute[] Interceptors(MethodInfo m)
		{
			var attrs = Attribute.GetCustomAttributes(m, typeof(InterceptorAttribute), true).Cast<InterceptorAttribute>().ToArray();
			// an abstract accessor method without SqlQuery or SprocName runs the stored procedure of its name (GetSpName)
			if (m.IsAbstract && typeof(DataAccess.DataAccessorBase).IsAssignableFrom(m.DeclaringType)
				&& !attrs.Any(a => a is DataAccess.SqlQueryAttribute || a is DataAccess.SprocNameAttribute))
				attrs = attrs.Concat(new[] { new DataAccess.SprocNameAttribute(null) }).ToArray();
			return attrs;
		}

		static bool Overridable(MethodInfo m)
		{
			return m.IsVirtual && !m.IsFinal && (m.IsPublic || m.IsFamily || m.IsFamilyOrAssembly);
		}

		static readonly Dictionary<Type, PropertyInfo[]> _props = new Dictionary<Type, PropertyInfo[]>();
		static int _count;

		static bool IsAccessor(MethodInfo m)
		{
			return m.IsSpecialName && (m.Name.StartsWith("get_", StringComparison.Ordinal) || m.Name.StartsWith("set_", StringComparison.Ordinal));
		}

		static MethodInfo[] MethodsToBuild(Type type)
		{
			return type.GetMethods(All).Where(m => m.IsAbstract && !IsAccessor(m) || Overridable(m) && !m.IsAbstract && Interceptors(m).Length > 0).ToArray();
		}

		static PropertyInfo[] AbstractProperties(Type type)
		{
			return type.GetProperties(All).Where(p => p.GetIndexParameters().Length == 0 && p.GetAccessors(true).Any(a => a.IsAbstract)).ToArray();
		}

		/// <summary>The abstract properties of the original type that the generated class implements (none for other types).</summary>
		public static PropertyInfo[] GetImplementedProperties(Type type)
		{
			lock (_impl)
			{
				PropertyInfo[] props;
				return _props.TryGetValue(type, out props) ? props : new PropertyInfo[0];
			}
		}

		/// <summary>The generated class for a type that has abstract or intercepted methods, the type itself otherwise.</summary>
		public static Type GetType(Type type)
		{
			lock (_impl)
			{
				Type impl;
				if (_impl.TryGetValue(type, out impl))
					return impl;
				impl = _orig.ContainsKey(type) || type.IsSealed || !type.IsClass || type.IsGenericTypeDefinition
					|| !type.IsAbstract && MethodsToBuild(type).Length == 0 ? type : Build(type);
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

			// the simple name stays; generic or nested types get a number in their namespace part
			var ns = "BLToolkit.Generated." + (baseType.Namespace ?? "") + (baseType.IsNested || baseType.IsGenericType ? ".T" + ++_count : "");
			var tb = _module.DefineType(ns + "." + (baseType.IsGenericType ? baseType.Name.Split('`')[0] : baseType.Name),
				TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.BeforeFieldInit, baseType);
			tb.SetCustomAttribute(new CustomAttributeBuilder(typeof(BLToolkitGeneratedAttribute).GetConstructor(Type.EmptyTypes), new object[0]));

			var init = typeof(TypeFactory).GetMethod("InitInstance", BindingFlags.Static | BindingFlags.Public);
			foreach (var ctor in baseType.GetConstructors(All).Where(c => c.IsPublic || c.IsFamily || c.IsFamilyOrAssembly))
			{
				var ps = ctor.GetParameters().Select(p => p.ParameterType).ToArray();
				var il = tb.DefineConstructor(MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, ps).GetILGenerator();
				// like field initializers: the members are set before the base constructor, which may use them
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Call, init);
				for (var i = 0; i <= ps.Length; i++)
					il.Emit(OpCodes.Ldarg, i);
				il.Emit(OpCodes.Call, ctor);
				il.Emit(OpCodes.Ret);
			}

			var props = AbstractProperties(baseType);
			foreach (var prop in props)
				BuildProperty(tb, prop);
			BuildPathProperties(tb, baseType);

			var baseCalls = new List<KeyValuePair<InterceptedMethod, string>>();

			foreach (var m in MethodsToBuild(baseType))
			{
				var ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
				if (m.IsGenericMethodDefinition)
					throw new TypeBuilderException(string.Format("{0}.{1}: generic methods and abstract properties are not built.", baseType.FullName, m.Name));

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

					// InterceptedMethod.Invoke(id, this, new object[] { args }); ref/out arguments are copied back
					var args = il.DeclareLocal(typeof(object[]));
					il.Emit(OpCodes.Ldc_I4, ps.Length);
					il.Emit(OpCodes.Newarr, typeof(object));
					il.Emit(OpCodes.Stloc, args);
					for (var i = 0; i < ps.Length; i++)
					{
						var pt = ps[i].IsByRef ? ps[i].GetElementType() : ps[i];
						il.Emit(OpCodes.Ldloc, args);
						il.Emit(OpCodes.Ldc_I4, i);
						il.Emit(OpCodes.Ldarg, i + 1);
						if (ps[i].IsByRef)
							il.Emit(OpCodes.Ldobj, pt);
						if (pt.IsValueType || pt.IsGenericParameter)
							il.Emit(OpCodes.Box, pt);
						il.Emit(OpCodes.Stelem_Ref);
					}
					il.Emit(OpCodes.Ldc_I4, id);
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldloc, args);
					il.Emit(OpCodes.Call, typeof(InterceptedMethod).GetMethod("Invoke", BindingFlags.Public | BindingFlags.Static));
					if (m.ReturnType == typeof(void))
						il.Emit(OpCodes.Pop);
					else
						il.Emit(OpCodes.Unbox_Any, m.ReturnType);
					for (var i = 0; i < ps.Length; i++)
					{
						if (!ps[i].IsByRef)
							continue;
						var pt = ps[i].GetElementType();
						il.Emit(OpCodes.Ldarg, i + 1);
						il.Emit(OpCodes.Ldloc, args);
						il.Emit(OpCodes.Ldc_I4, i);
						il.Emit(OpCodes.Ldelem_Ref);
						il.Emit(OpCodes.Unbox_Any, pt);
						il.Emit(OpCodes.Stobj, pt);
					}
				}
				il.Emit(OpCodes.Ret);
				tb.DefineMethodOverride(mb, m);
			}

			var type = tb.CreateTypeInfo().AsType();
			foreach (var bc in baseCalls)
				bc.Key.BaseCall = type.GetMethod(bc.Value, BindingFlags.Instance | BindingFlags.NonPublic);
			_props[type] = props;
			return type;
		}

		static string FieldName(PropertyInfo prop)
		{
			return "<" + prop.Name + ">_field";
		}

		static void BuildProperty(System.Reflection.Emit.TypeBuilder tb, PropertyInfo prop)
		{
			var field    = tb.DefineField(FieldName(prop), prop.PropertyType, FieldAttributes.Private);
			var getter   = prop.GetGetMethod(true);
			var setter   = prop.GetSetMethod(true);
			var editable = typeof(EditableObjects.EditableObject).IsAssignableFrom(prop.DeclaringType);

			if (getter != null && getter.IsAbstract)
			{
				var mb = tb.DefineMethod(getter.Name, AccessorAttributes(getter), prop.PropertyType, Type.EmptyTypes);
				var il = mb.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldfld, field);
				il.Emit(OpCodes.Ret);
				tb.DefineMethodOverride(mb, getter);
			}
			if (setter != null && setter.IsAbstract)
			{
				var mb = tb.DefineMethod(setter.Name, AccessorAttributes(setter), typeof(void), new[] { prop.PropertyType });
				var il = mb.GetILGenerator();
				if (editable)
				{
					// old = field; field = value; if (!EqualityComparer<T>.Default.Equals(old, value)) OnMemberChanged(name, old);
					// (the object is always stored: an equal one, as a loaded stock for its placeholder of the same id, replaces it)
					var cmp  = typeof(EqualityComparer<>).MakeGenericType(prop.PropertyType);
					var same = il.DefineLabel();
					var old  = il.DeclareLocal(prop.PropertyType);
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldfld, field);
					il.Emit(OpCodes.Stloc, old);
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldarg_1);
					il.Emit(OpCodes.Stfld, field);
					il.Emit(OpCodes.Call, cmp.GetProperty("Default").GetGetMethod());
					il.Emit(OpCodes.Ldloc, old);
					il.Emit(OpCodes.Ldarg_1);
					il.Emit(OpCodes.Callvirt, cmp.GetMethod("Equals", new[] { prop.PropertyType, prop.PropertyType }));
					il.Emit(OpCodes.Brtrue, same);
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldstr, prop.Name);
					il.Emit(OpCodes.Ldloc, old);
					if (prop.PropertyType.IsValueType)
						il.Emit(OpCodes.Box, prop.PropertyType);
					il.Emit(OpCodes.Callvirt, typeof(EditableObjects.EditableObject).GetMethod("OnMemberChanged", BindingFlags.Instance | BindingFlags.NonPublic));
					il.MarkLabel(same);
				}
				else
				{
					il.Emit(OpCodes.Ldarg_0);
					il.Emit(OpCodes.Ldarg_1);
					il.Emit(OpCodes.Stfld, field);
				}
				il.Emit(OpCodes.Ret);
				tb.DefineMethodOverride(mb, setter);
			}
		}

		static MethodAttributes AccessorAttributes(MethodInfo m)
		{
			return (m.IsPublic ? MethodAttributes.Public : MethodAttributes.Family) | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
		}

		/// <summary>Run by every generated constructor before the base one: [Parameter] values, and objects for the other reference-typed members.</summary>
		public static void InitInstance(object obj)
		{
			foreach (var prop in GetImplementedProperties(obj.GetType()))
			{
				var field = obj.GetType().GetField(FieldName(prop), BindingFlags.Instance | BindingFlags.NonPublic);
				var type  = prop.PropertyType;
				var param = (ParameterAttribute)Attribute.GetCustomAttribute(prop, typeof(ParameterAttribute), true);
				if (param != null)
					field.SetValue(obj, ParameterValue(type, param.Parameters));
				else if (field.GetValue(obj) == null && type.IsClass && type != typeof(string) && !type.IsArray
					&& !prop.IsDefined(typeof(NoInstanceAttribute), true) && (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) != null))
					field.SetValue(obj, Reflection.TypeAccessor.GetAccessor(type).CreateInstance());
			}
		}

		static object ParameterValue(Type type, object[] args)
		{
			var u = Nullable.GetUnderlyingType(type) ?? type;
			if (args.Length == 1 && (args[0] == null || u.IsInstanceOfType(args[0])))
				return args[0];
			if (args.Length == 1 && u.IsEnum)
				return Enum.ToObject(u, args[0]);
			if (args.Length == 1 && args[0] is IConvertible && typeof(IConvertible).IsAssignableFrom(u))
				return Convert.ChangeType(args[0], u, System.Globalization.CultureInfo.InvariantCulture);
			return Activator.CreateInstance(Reflection.TypeAccessor.GetAccessor(type).Type, args);
		}
	}
}
