// Stand-in for BLToolkit (not served by any registry): the columns of nested objects. A class-level
// MapField("SuperAccountId", "Owner.Id") maps a member of the object held by Owner. linq2db would have to construct
// that object (an abstract class) to fill it, so the generated class gets one public property per such column
// ("$SuperAccountId") that reads and writes Owner.Id, creating the Owner object when there is none; the metadata
// reader maps the column to it.
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using BLToolkit.Mapping;

namespace BLToolkit.TypeBuilder
{
	public static partial class TypeFactory
	{
		internal const string PathPropertyPrefix = "$";

		/// <summary>The property of a generated class that holds the column of a nested member.</summary>
		public static bool IsPathProperty(PropertyInfo property)
		{
			return property.Name.StartsWith(PathPropertyPrefix, StringComparison.Ordinal);
		}

		/// <summary>The class-level MapFields of a type and its interfaces that name a member of a nested object ("Owner.Id").</summary>
		internal static MapFieldAttribute[] PathMapFields(Type type)
		{
			return Attribute.GetCustomAttributes(type, typeof(MapFieldAttribute), true)
				.Concat(type.GetInterfaces().SelectMany(i => Attribute.GetCustomAttributes(i, typeof(MapFieldAttribute), true))).Cast<MapFieldAttribute>()
				.Where(a => a.OrigName != null && a.OrigName.Contains("."))
				.GroupBy(a => a.MapName).Select(g => g.First()).ToArray();
		}

		/// <summary>The type of the member at the end of a dotted path, or null when the path names no member.</summary>
		static Type PathType(Type type, string path)
		{
			foreach (var name in path.Split('.'))
			{
				var p = type.GetProperty(name, All);
				if (p == null)
					return null;
				type = p.PropertyType;
			}
			return type;
		}

		static void BuildPathProperties(System.Reflection.Emit.TypeBuilder tb, Type baseType)
		{
			foreach (var mf in PathMapFields(baseType))
			{
				var type = PathType(baseType, mf.OrigName);
				if (type == null)
					continue;
				var name = PathPropertyPrefix + mf.MapName;
				var pb   = tb.DefineProperty(name, PropertyAttributes.None, type, Type.EmptyTypes);
				const MethodAttributes attrs = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName;

				var get = tb.DefineMethod("get_" + name, attrs, type, Type.EmptyTypes);
				var il  = get.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldstr, mf.OrigName);
				il.Emit(OpCodes.Call, typeof(TypeFactory).GetMethod("GetPathValue", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(type));
				il.Emit(OpCodes.Ret);
				pb.SetGetMethod(get);

				var set = tb.DefineMethod("set_" + name, attrs, typeof(void), new[] { type });
				il = set.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldstr, mf.OrigName);
				il.Emit(OpCodes.Ldarg_1);
				if (type.IsValueType)
					il.Emit(OpCodes.Box, type);
				il.Emit(OpCodes.Call, typeof(TypeFactory).GetMethod("SetPathValue", BindingFlags.Public | BindingFlags.Static));
				il.Emit(OpCodes.Ret);
				pb.SetSetMethod(set);
			}
		}

		/// <summary>The value at the end of the path; the default value when an object on the way is missing.</summary>
		public static T GetPathValue<T>(object obj, string path)
		{
			foreach (var name in path.Split('.'))
			{
				if (obj == null)
					return default(T);
				obj = obj.GetType().GetProperty(name, All).GetValue(obj, null);
			}
			return obj == null ? default(T) : (T)obj;
		}

		/// <summary>Sets the member at the end of the path, creating the objects on the way that are missing.</summary>
		public static void SetPathValue(object obj, string path, object value)
		{
			var names = path.Split('.');
			for (var i = 0; i < names.Length - 1; i++)
			{
				var p    = obj.GetType().GetProperty(names[i], All);
				var next = p.GetValue(obj, null);
				if (next == null)
				{
					next = Reflection.TypeAccessor.GetAccessor(p.PropertyType).CreateInstance();
					p.SetValue(obj, next, null);
				}
				obj = next;
			}
			var last = obj.GetType().GetProperty(names[names.Length - 1], All);
			var type = Nullable.GetUnderlyingType(last.PropertyType) ?? last.PropertyType;
			last.SetValue(obj, value == null || type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type), null);
		}
	}
}
