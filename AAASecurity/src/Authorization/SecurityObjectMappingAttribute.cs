/*
 * Points a method or property at a member of another type whose security object it should use, as
 * AuditConfig does for its audit settings.
 */
namespace AAASecurity.Authorization
{
    using System;

    [AttributeUsage( AttributeTargets.Method | AttributeTargets.Property )]
    public sealed class SecurityObjectMappingAttribute : Attribute
    {
        public SecurityObjectMappingAttribute( Type type,
                                               string member )
        {
            Type = type;
            Member = member;
        }

        /// <summary>
        /// The single-argument form stores an empty string, not null, in Member.
        /// </summary>
        public SecurityObjectMappingAttribute( Type type )
                : this( type, string.Empty )
        {
        }

        public string Member
        {
            get;
            private set;
        }

        public Type Type
        {
            get;
            private set;
        }
    }
}
