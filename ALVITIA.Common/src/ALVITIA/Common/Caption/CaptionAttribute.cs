/*
 * Resolves display captions for types and members and localizes them through a ResourceManager
 * when a resource type and name are set. A caption comes from a CaptionAttribute found by
 * reflection or from one registered at runtime with Assosiate. Three static locked dictionaries
 * cache type captions, member captions and one resource manager per resource type. Cache keys pass
 * first through the optional TypeResolve and MemberResolve hooks, so several types or members can
 * share one entry. CaptionTypeDescriptor indexes a type's public members by name so captions can
 * be read or registered by a member-name string. Lookups fall back to the type or member name when
 * no caption text is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace ALVITIA.Common.Caption
{
    /// <summary>
    /// Link a caption to an enum item
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class CaptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Values may be null: a scan that finds no attribute stores null, so later lookups skip
        /// reflection and return null straight away.
        /// </summary>
        private static readonly Dictionary<object, CaptionAttribute> _typeAssosiations = new Dictionary<object, CaptionAttribute>();
        private static readonly Dictionary<object, CaptionAttribute> _memberAssosiations = new Dictionary<object, CaptionAttribute>();
        /// <summary>
        /// One ResourceManager per resource type, created on first use by GetResourceManager and
        /// reused for every culture.
        /// </summary>
        private static readonly Dictionary<Type, ResourceManager> _managers = new Dictionary<Type, ResourceManager>();

        /// <summary>
        /// When set, its result replaces the Type as the cache key in GetTypeCaption and Assosiate.
        /// Entries already stored under earlier keys are not moved.
        /// </summary>
        public static Func<Type, object> TypeResolve;

        public static Func<MemberInfo, object> MemberResolve;

        /// <summary>
        /// No resource type is set, so Description returns this literal text unchanged.
        /// </summary>
        public CaptionAttribute(string caption) : this( caption, null, null ) { }

        /// <summary>
        /// The base text is empty, so when the resource string is missing, Description is empty and
        /// GetLocalizedCaption falls back to the type or member name.
        /// </summary>
        public CaptionAttribute(Type resourceType, string resourceName) : this( string.Empty, resourceType, resourceName )
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
        }

        public CaptionAttribute(string caption, Type resourceType, string resourceName) : base( caption )
        {
            ResourceName = resourceName;
            ResourceType = resourceType;
        }

        [Obsolete( "Use Description property" )]
        public string Caption { get { return Description; } }

        public string ResourceName { get; set; }

        public Type ResourceType { get; set; }

        /// <summary>
        /// Localizes on every read with the current thread culture, because LocalizedCaption gets a
        /// null culture. DescriptionValue keeps the raw caption given to the base constructor.
        /// </summary>
        public override string Description { get { return LocalizedCaption( null, this ); } }

        /// <summary>
        /// Returns member.Name when neither an attribute nor an association exists, or when the
        /// localized text is empty. Example: field Red with [Caption("Rot")] gives "Rot", and
        /// without it gives "Red".
        /// </summary>
        public static string GetLocalizedCaption(CultureInfo culture, MemberInfo member)
        {
            var memberCaption = GetMemberCaption( member );
            if ( memberCaption == null )
                return member.Name;

            var res = LocalizedCaption( culture, memberCaption );
            return string.IsNullOrEmpty( res ) ? member.Name : res;
        }

        public static string GetLocalizedCaption(CultureInfo culture, Type type)
        {
            var typeCaption = GetTypeCaption( type );

            if ( typeCaption == null )
                return type.Name;

            var res = LocalizedCaption( culture, typeCaption );
            return string.IsNullOrEmpty( res ) ? type.Name : res;
        }

        /// <summary>
        /// Tries the resource string for the culture first, then the literal DescriptionValue. The
        /// literal is returned when there is no resource type, no resource name, an empty resource
        /// value or an exception during lookup, such as a missing resource manifest.
        /// </summary>
        private static string LocalizedCaption(CultureInfo culture, CaptionAttribute typeCaption)
        {
            Type resType = null;
            var result = typeCaption.DescriptionValue;

            resType = typeCaption.ResourceType;

            if ( resType == null )
                return result;

            if ( culture == null )
                culture = Thread.CurrentThread.CurrentCulture;

            var name = typeCaption.ResourceName;

            if ( string.IsNullOrEmpty( name ) )
                return result;

            var rm = GetResourceManager( resType );
            try
            {
                var res = rm != null ? rm.GetString( name, culture ) : string.Empty;
                return string.IsNullOrEmpty( res ) ? result : res;
            }
            catch
            {
                return result;
            }
        }


        /// <summary>
        /// The cache key is the resolved member, but the attribute scan reads the original member
        /// with inheritance on. The result, null included, is stored for that key.
        /// </summary>
        public static CaptionAttribute GetMemberCaption(MemberInfo member)
        {
            CaptionAttribute typeCaption;

            var resolvedMember = GetResolvedMember( member );

            // The first lookup takes the lock on its own; the lock and the second lookup make sure the
            // attribute scan runs once per key.
            lock ( _memberAssosiations )
            if ( _memberAssosiations.TryGetValue( resolvedMember, out typeCaption ) )
            {
                return typeCaption;
            }

            lock ( _memberAssosiations )
            {
                if ( _memberAssosiations.TryGetValue( resolvedMember, out typeCaption ) )
                {
                    return typeCaption;
                }

                // Filtering by typeof(CaptionAttribute) also returns derived attributes such as
                // CodeConvertCaptionAttribute. When several members resolve to one key, the
                // attribute of the first member scanned serves all of them.
                typeCaption = member.GetCustomAttributes( typeof (CaptionAttribute), true ).OfType<CaptionAttribute>().FirstOrDefault();
                _memberAssosiations[resolvedMember] = typeCaption;
            }
            return typeCaption;
        }

        public static CaptionAttribute GetTypeCaption(Type type)
        {
            CaptionAttribute typeCaption;

            var resolvedType = GetResolvedType( type );

            lock ( _typeAssosiations )
            if ( _typeAssosiations.TryGetValue( resolvedType, out typeCaption ) )
            {
                return typeCaption;
            }

            lock ( _typeAssosiations )
            {
                if ( _typeAssosiations.TryGetValue( resolvedType, out typeCaption ) )
                {
                    return typeCaption;
                }

                // Same rule as for members: derived caption attributes match, and the first type
                // scanned for a resolved key decides the cached caption for every type mapping to
                // it.
                typeCaption = type.GetCustomAttributes( typeof (CaptionAttribute), true ).OfType<CaptionAttribute>().FirstOrDefault();
                _typeAssosiations[resolvedType] = typeCaption;
            }
            return typeCaption;
        }

        /// <summary>
        /// Overwrites any cached or attribute-derived entry for the resolved key, so later
        /// GetTypeCaption calls return this association without scanning attributes.
        /// </summary>
        public static void Assosiate(Type type, string caption, Type resourceType, string resourceName)
        {
            var resolvedType = GetResolvedType( type );
            lock ( _typeAssosiations )
                _typeAssosiations[resolvedType] = new CaptionAttribute( caption, resourceType, resourceName );
        }

        private static object GetResolvedType(Type type)
        {
            if ( TypeResolve != null )
            {
                return TypeResolve( type );
            }
            return type;
        }

        /// <summary>
        /// Replaces whatever is cached for the resolved member. The attribute on the member is then
        /// ignored for as long as the process runs.
        /// </summary>
        public static void Assosiate(MemberInfo member, string caption, Type resourceType, string resourceName)
        {
            var resolvedMember = GetResolvedMember( member );

            lock ( _memberAssosiations )
                _memberAssosiations[resolvedMember] = new CaptionAttribute( caption, resourceType, resourceName );
        }

        private static object GetResolvedMember(MemberInfo member)
        {
            object resolvedMember = member;

            if ( MemberResolve != null )
            {
                resolvedMember = MemberResolve( member );
            }
            return resolvedMember;
        }

        private static ResourceManager GetResourceManager(Type type)
        {
            ResourceManager resourceManager;

            lock ( _managers )
            if ( _managers.TryGetValue( type, out resourceManager ) )
                return resourceManager;
            lock ( _managers )
            {
                if ( _managers.TryGetValue( type, out resourceManager ) )
                    return resourceManager;
                resourceManager = new ResourceManager( type );
                _managers[type] = resourceManager;
            }

            return resourceManager;
        }
    }

    /// <summary>
    /// Per-type helper, created once per Type and cached, that maps public member names to
    /// MemberInfo so captions can be read or registered by name.
    /// </summary>
    public class CaptionTypeDescriptor
    {
        private static Dictionary<Type, CaptionTypeDescriptor> _descriptors = new Dictionary<Type, CaptionTypeDescriptor>( 10 );

        private Dictionary<string, MemberInfo> _membersCache;

        public Type Type { get; private set; }

        public string GetCaption(CultureInfo cultureInfo = null)
        {
            return CaptionAttribute.GetLocalizedCaption( cultureInfo, Type );
        }

        public string GetCaption(MemberInfo member, CultureInfo cultureInfo = null)
        {
            return CaptionAttribute.GetLocalizedCaption( cultureInfo, member );
        }

        /// <summary>
        /// An unknown name is returned as it is, while AssosiateMember with a name throws for the
        /// same input.
        /// </summary>
        public string GetCaption(string member, CultureInfo cultureInfo = null)
        {
            MemberInfo memberInfo;

            if ( !_membersCache.TryGetValue( member, out memberInfo ) )
                return member;

            return GetCaption( memberInfo, cultureInfo );
        }

        /// <summary>
        /// Private, so instances come only from GetCaptionTypeDescriptor. GetMembers returns public
        /// members only; overloaded methods share a name, and the last one enumerated wins the
        /// slot.
        /// </summary>
        private CaptionTypeDescriptor(Type type)
        {
            Type = type;
            var members = type.GetMembers();
            _membersCache = new Dictionary<string, MemberInfo>( members.Length );
            foreach ( MemberInfo member in members )
            {
                _membersCache[member.Name] = member;
            }
        }

        public static CaptionTypeDescriptor GetCaptionTypeDescriptor(Type type)
        {
            CaptionTypeDescriptor descriptor;

            lock ( _descriptors )
            if ( _descriptors.TryGetValue( type, out descriptor ) )
                return descriptor;

            lock ( _descriptors )
            {
                if ( _descriptors.TryGetValue( type, out descriptor ) )
                    return descriptor;

                descriptor = new CaptionTypeDescriptor( type );
                _descriptors[type] = descriptor;
            }
            return descriptor;
        }

        /// <summary>
        /// Writes to the static CaptionAttribute cache, so the association affects every caller of
        /// GetTypeCaption for this type, not only this descriptor.
        /// </summary>
        public void AssosiateType(string caption, Type resourceType, string resourceName)
        {
            CaptionAttribute.Assosiate( Type, caption, resourceType, resourceName );
        }

        public void AssosiateMember(MemberInfo member, string caption, Type resourceType, string resourceName)
        {
            CaptionAttribute.Assosiate( member, caption, resourceType, resourceName );
        }

        public void AssosiateMember(string member, string caption, Type resourceType, string resourceName)
        {
            MemberInfo memberInfo;

            if ( !_membersCache.TryGetValue( member, out memberInfo ) )
                throw new InvalidOperationException( string.Format( "Unknown member {0} of type {1}", member, Type.FullName ) );

            AssosiateMember( memberInfo, caption, resourceType, resourceName );
        }
    }
}
