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
                Type[] parTypes = new System.Type[] { typeof(string) };

                // Only a constructor taking a single string is looked up, so parameters must hold
                // exactly one argument; if T has no such constructor nothing is thrown and the
                // check passes silently.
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
