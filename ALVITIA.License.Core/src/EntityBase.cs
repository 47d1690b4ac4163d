/*
 * Root of the license entities. It gives each entity a Guid and a text form, and AppendData writes
 * the hash input that subclasses extend.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace ALVITIA.License.Core
{
    [DataContract, Serializable]
    public abstract class EntityBase: IProvideHash
    {
        #region Fields
        private Guid? _guid;
        #endregion

        #region DateTimeFormat
        
        protected static readonly string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// The second entry accepts the same pattern with a trailing offset such as +03:00.
        /// </summary>
        protected static readonly string[] DateTimeFormats = new[] { DateTimeFormat, DateTimeFormat + "zzz" };
        #endregion

        #region Properties
        [DataMember]
        public Guid Guid
        {
            get
            {
                // Assigned lazily on first read, so an entity with no stored Guid gets a new
                // random one that stays the same for that instance.
                _guid = _guid ?? Guid.NewGuid();
                return _guid.Value;
            }
            set { _guid = value; }
        }
        [XmlIgnore]
        public string Description { get { return  this.ToString(); } }
        #endregion

        #region Methods
        internal protected abstract StringBuilder AddInfo(StringBuilder sb, string ident);

        /// <summary>
        /// Writes the Guid in invariant culture followed by "$"; overrides call this first and then
        /// append their own fields.
        /// </summary>
        public virtual void AppendData(StringBuilder sb)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", Guid);
            sb.Append("$");
        }
        public override string ToString()
        {
            return AddInfo(new StringBuilder(), string.Empty).ToString();
        }
        #endregion
    }
}
