using System;
using System.Reflection;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Throws an exception of type T when the condition fails.
    /// </summary>
    public static class Contract
    {
        public static void Requires<T>(bool condition, params object[] parameters)
            where T : Exception
        {
            if (!condition)
            {
                System.Type exceptionType = typeof(T);
                Type[] parTypes = Array.ConvertAll(parameters, p => p == null ? typeof(string) : p.GetType());

                // The constructor is looked up by the types of the arguments given (a null counts as a
                // string); if T has no such constructor nothing is thrown and the check passes silently.
                var ctor = exceptionType.GetConstructor(parTypes);
                if (ctor != null)
                {
                    T exception = (T)ctor.Invoke(parameters);
                    throw exception;
                }
            }
        }
    }
}
