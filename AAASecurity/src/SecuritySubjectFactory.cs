/*
 * Picks the concrete type for each mapped row: rows whose IsGroup is true are built as
 * SecuritySubject and all others as User. Without an InitContext it just creates the accessor's
 * own type.
 */
using BLToolkit.Data;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace AAASecurity
{
    internal class SecuritySubjectFactory : IObjectFactory
    {
        public object CreateInstance(TypeAccessor typeAccessor, InitContext context)
        {
            if (context == null)
            {
                return typeAccessor.CreateInstance();
            }
            // The raw IsGroup value is unboxed to bool, so it must be a non-null boolean.
            object isGroup = context.DataSource.GetValue(context.SourceObject, "IsGroup");
            if ((bool)isGroup)
                context.ObjectMapper = ObjectMapper<SecuritySubject>.Instance;
            else
                context.ObjectMapper = ObjectMapper<User>.Instance; 
            return context.ObjectMapper.TypeAccessor.CreateInstance(context);
        }
    }
}
