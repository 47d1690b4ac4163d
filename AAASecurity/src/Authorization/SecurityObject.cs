/*
 * Describes a securable operation by key, display name and group, stored through BLToolkit in the
 * SecObject table, and resolves instances from reflection members. A member resolves first through
 * a SecurityObjectMappingAttribute that redirects to a member of another type, and otherwise
 * through its own SecurityObjectAttribute. Results, including null for members with neither
 * attribute, are cached per MemberInfo under one lock, and the stack-trace and type-plus-name
 * overloads all funnel into that cached lookup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

using AAASecurity.Properties;

namespace AAASecurity.Authorization {
    /// <summary>
    /// Represent a security object.
    /// </summary>
    [TableName("SecObject")]
    public class SecurityObject {
        /// <summary>
        /// Database identity, separate from Key, which is what equality uses.
        /// </summary>
        [Identity, PrimaryKey]
        [MapField("ObjectID")]
        public int Id { get; set; }
        [MapField("ObjectKey")]
        public string Key { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }

        #region static instances
        /// <summary>
        /// A null entry records that the member has no security object, so its attributes are not
        /// read again.
        /// </summary>
        private static Dictionary<MemberInfo, SecurityObject> _miCash = new Dictionary<MemberInfo, SecurityObject>();
        /// <summary>
        /// Guards every read and write of the shared static cache.
        /// </summary>
        private static object _syncRoot = new object();
        #endregion

        #region constructors
        public SecurityObject()
            : this(string.Empty, string.Empty, string.Empty) {
        }

        /// <summary>
        /// Falls back to the common group text from resources.
        /// </summary>
        public SecurityObject(string key, string name)
            : this(key, name, Resources.CommonGroup) {
        }

        public SecurityObject(string key, string name, string group) {
            Key = key;
            Name = name;
            Group = group;
        }
        #endregion

        #region public equality and identifity
        /// <summary>
        /// Equality and hashing use only Key, ignoring Id, Name and Group.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is SecurityObject)) return false;
            return Key == ((SecurityObject)obj).Key;
        }

        public override int GetHashCode() {
            return Key.GetHashCode();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns ToString() value.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return Name;
        }
        /// <summary>
        /// Gets SecurityObject instance by MemberInfo instance.
        /// </summary>
        /// <param name="mi">The MemberInfo instance.</param>
        /// <returns>SecurityObject instance</returns>
        public static SecurityObject GetInstance(MemberInfo mi) {
            SecurityObject res;
            bool found;
            // On a miss the cache is checked again inside a second lock, so two threads missing
            // together do not both call Add, which would throw on the duplicate key.
            lock(_syncRoot) found = _miCash.TryGetValue(mi, out res);
            if(!found) {
                lock(_syncRoot) {
                    if(!_miCash.TryGetValue(mi, out res)) {
                        res = GetMappedInstance(mi);
                        // A mapping attribute takes precedence over the member's own attribute.
                        if(res == null) res = GetInstanceInternal(mi);
                        _miCash.Add(mi, res);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Gets SecurityObject instance by StackTrace instance.
        /// </summary>
        /// <param name="st">The StackTrace instance.</param>
        /// <returns>SecurityObject instance</returns>
        public static SecurityObject GetInstance(StackTrace st) {
            // Frames run from the innermost call outward, so the nearest annotated method wins.
            foreach (StackFrame sf in st.GetFrames()) {
                SecurityObject so = GetInstance(sf.GetMethod());
                if (so != null) return so;
            }
            return null;
        }

        /// <summary>
        /// Gets SecurityObject instance for current caller from Stack Trace.
        /// </summary>
        /// <returns>Secutiry object instance or null</returns>
        public static SecurityObject GetInstance() {
            // The first frames are the lookup methods themselves, which carry no security
            // attribute, so the search moves on to the callers.
            return GetInstance(new StackTrace());
        }
        /// <summary>
        /// Gets SecurityObject instance by type and no localized key.
        /// </summary>
        /// <param name="type">Owner object type.</param>
        /// <param name="member">Member name.</param>
        /// <param name="caption">Member caption</param>
        /// <returns>Security object instance</returns>
        public static SecurityObject GetInstance(Type type, string member, string caption) {
            // The name match ignores case, and the first matching member that resolves wins;
            // caption is not used.
            foreach(MemberInfo mi in type.GetMembers(AAASecurity.Configuration.SecExtract.BindingFlags)) {
                if(mi.Name.Equals(member, StringComparison.OrdinalIgnoreCase)) {
                    SecurityObject res = GetInstance(mi);
                    if(res != null) return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Same dotted form as GetInstanceInternal, e.g. type Shop.Order and member Save give
        /// Shop.Order.Save.
        /// </summary>
        public static string GetKey(Type type, string member) {
            return type.FullName + "." + member;
        }
        #endregion

        #region private methods
        private static SecurityObject GetMappedInstance(MemberInfo mi) {
            object[] attrs = mi.GetCustomAttributes(typeof(SecurityObjectMappingAttribute), true);
            if(attrs.Length == 0) return null;
            SecurityObjectMappingAttribute sma = attrs[0] as SecurityObjectMappingAttribute;
            // With no member named on the attribute, the target type is searched for one with the
            // annotated member's name.
            string member = string.IsNullOrEmpty(sma.Member) ? mi.Name : sma.Member;
            SecurityObject so = null;
            // The first match carrying a SecurityObjectAttribute supplies the object, so its key
            // names the target type, not the annotated one.
            MemberInfo[] members = sma.Type.GetMember(member, BindingFlags.Instance | BindingFlags.Static |
                BindingFlags.Public | BindingFlags.NonPublic);
            foreach(MemberInfo smi in members) {
                so = GetInstanceInternal(smi);
                if(so != null) return so;
            }
            return null;
        }

        private static SecurityObject GetInstanceInternal(MemberInfo mi) {
            object[] attrs = mi.GetCustomAttributes(typeof(SecurityObjectAttribute), true);
            if(attrs.Length == 0) return null;
            string key;
            try {
                // The key uses the accessor's OriginalType name; if BLToolkit cannot build an
                // accessor, the reflected type's name is used instead.
                TypeAccessor ta = TypeAccessor.GetAccessor(mi.ReflectedType);
                key = ta.OriginalType.FullName + "." + mi.Name;
            } catch (BLToolkit.TypeBuilder.TypeBuilderException) {
                key = mi.ReflectedType.FullName + "." + mi.Name;
            }
            // Name and group are localized against the declaring type, while the key follows the
            // reflected type.
            string name = LocalizationHelper.GetLocalizedSOName(mi.DeclaringType, (SecurityObjectAttribute)attrs[0], key);
            string group = LocalizationHelper.GetLocalizedSOGroup(mi.DeclaringType, (SecurityObjectAttribute)attrs[0], key);
            return new SecurityObject(key, name, group);
        }
        #endregion
    }
}
