// Stand-in for BLToolkit (not served by any registry): the aspect attributes that the data accessors (006) carry,
// written from their callers. Results are not cached here: every call reads the database, so [Cache] and [ClearCache]
// only mark the methods and CacheAspect.ClearCache has nothing to clear; [Log], [Counter] (call logging and counting)
// and [NoInterception] only mark them as well. [NotNull] on a parameter of an accessor method is a contract mark.
using System;

namespace BLToolkit.Aspects
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Method)]
	public class CacheAttribute : Attribute
	{
		public int MaxMinutes { get; set; }
		public int MaxSeconds { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class ClearCacheAttribute : Attribute
	{
		public ClearCacheAttribute()
		{
		}

		public ClearCacheAttribute(Type declaringType)
		{
			DeclaringType = declaringType;
		}

		public Type DeclaringType { get; private set; }
	}

	public static class CacheAspect
	{
		public static void ClearCache(Type declaringType)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
	public class LogAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
	public class CounterAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
	public class NoInterceptionAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	public class NotNullAttribute : Attribute
	{
	}
}
