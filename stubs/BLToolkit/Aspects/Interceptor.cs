// Stand-in for BLToolkit (not served by any registry): the aspect (interceptor) machinery, written from its callers.
// An InterceptorAttribute on a virtual or abstract method makes the class that TypeAccessor builds at run time
// (BLToolkit.TypeBuilder.TypeFactory) call the named Interceptor before/after the method, on an exception and finally.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace BLToolkit.Aspects
{
	[Flags]
	public enum InterceptType
	{
		BeforeCall = 0x01,
		AfterCall  = 0x02,
		OnCatch    = 0x04,
		OnFinally  = 0x08,
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
	public class InterceptorAttribute : Attribute
	{
		public InterceptorAttribute(Type interceptorType, InterceptType interceptType)
		{
			InterceptorType = interceptorType;
			InterceptType   = interceptType;
		}

		public Type          InterceptorType { get; private set; }
		public InterceptType InterceptType   { get; private set; }
	}

	public class CallMethodInfo
	{
		public CallMethodInfo(MethodInfo methodInfo)
		{
			MethodInfo = methodInfo;
		}

		/// <summary>The method of the original (not generated) class.</summary>
		public MethodInfo MethodInfo { get; private set; }
	}

	public class InterceptCallInfo
	{
		public CallMethodInfo CallMethodInfo { get; internal set; }
		public object[]       ParameterValues { get; internal set; }
		public DateTime       BeginCallTime  { get; internal set; }
		/// <summary>The object whose method is called.</summary>
		public object         Object         { get; internal set; }
		internal object        ReturnValue;
		internal InterceptType InterceptType;
	}

	public abstract class Interceptor
	{
		protected virtual void BeforeCall(InterceptCallInfo info) { }
		protected virtual void AfterCall (InterceptCallInfo info) { }
		protected virtual void OnCatch   (InterceptCallInfo info) { }
		protected virtual void OnFinally (InterceptCallInfo info) { }

		internal void Intercept(InterceptCallInfo info)
		{
			switch (info.InterceptType)
			{
				case InterceptType.BeforeCall: BeforeCall(info); break;
				case InterceptType.AfterCall:  AfterCall (info); break;
				case InterceptType.OnCatch:    OnCatch   (info); break;
				case InterceptType.OnFinally:  OnFinally (info); break;
			}
		}
	}

	/// <summary>Runs the interceptors of one generated method (called from the IL that TypeFactory emits).</summary>
	public sealed class InterceptedMethod
	{
		static readonly List<InterceptedMethod> _methods = new List<InterceptedMethod>();

		readonly CallMethodInfo _callMethodInfo;
		readonly List<KeyValuePair<InterceptType, Interceptor>> _interceptors = new List<KeyValuePair<InterceptType, Interceptor>>();
		internal MethodInfo BaseCall; // non-virtual call of the base method; null for an abstract one

		InterceptedMethod(MethodInfo method, IEnumerable<InterceptorAttribute> attrs)
		{
			_callMethodInfo = new CallMethodInfo(method);
			foreach (var a in attrs)
				_interceptors.Add(new KeyValuePair<InterceptType, Interceptor>(a.InterceptType, (Interceptor)Activator.CreateInstance(a.InterceptorType)));
		}

		internal static int Register(MethodInfo method, IEnumerable<InterceptorAttribute> attrs, out InterceptedMethod im)
		{
			lock (_methods)
			{
				_methods.Add(im = new InterceptedMethod(method, attrs));
				return _methods.Count - 1;
			}
		}

		public static object Invoke(int id, object obj, object[] args)
		{
			InterceptedMethod m;
			lock (_methods) m = _methods[id];
			return m.Invoke(obj, args);
		}

		void Run(InterceptCallInfo info, InterceptType type)
		{
			info.InterceptType = type;
			foreach (var i in _interceptors)
				if ((i.Key & type) != 0)
					i.Value.Intercept(info);
		}

		object Invoke(object obj, object[] args)
		{
			var info = new InterceptCallInfo { CallMethodInfo = _callMethodInfo, ParameterValues = args, BeginCallTime = DateTime.Now, Object = obj };
			Run(info, InterceptType.BeforeCall);
			try
			{
				if (BaseCall != null)
				{
					try
					{
						info.ReturnValue = BaseCall.Invoke(obj, args);
					}
					catch (TargetInvocationException e)
					{
						System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
				}
				Run(info, InterceptType.AfterCall);
				var type = _callMethodInfo.MethodInfo.ReturnType;
				// an abstract method returns the default value of its type
				return info.ReturnValue == null && type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : info.ReturnValue;
			}
			catch
			{
				Run(info, InterceptType.OnCatch);
				throw;
			}
			finally
			{
				Run(info, InterceptType.OnFinally);
			}
		}
	}
}
