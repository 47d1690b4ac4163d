/*
 * Marks a method or property as a security object with a display name and a group; SecExtract
 * finds these attributes by reflection and writes matching database rows.
 */
namespace AAASecurity.Authorization
{
    using System;

    [AttributeUsage( AttributeTargets.Method | AttributeTargets.Property )]
    public sealed class SecurityObjectAttribute : Attribute, IProtected
    {
        public SecurityObjectAttribute( string name, string group )
        {
            Name = name;
            Group = group;
        }

        public string Name
        {
            get;
            private set;
        }

        public string Group
        {
            get;
            private set;
        }
    }
}
