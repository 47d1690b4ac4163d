/*
 * A coded, named setting whose Value is limited to null, string, int, bool, DateTime or decimal.
 * Assigning Value picks the matching typed setter, which records ValueType, and the typed getters
 * check ValueType before casting. AppendData adds "Code=Value;" after the base Guid for the hash
 * input, and AddInfo renders a one-line description.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using ALVITIA.License.Core.Properties;

namespace ALVITIA.License.Core
{
    [DataContract]
    public class Feature : CodedEntity, IProvideHash
    {
        #region Fields
        /// <summary>
        /// Holds the boxed value; it is always written together with ValueType so the two agree.
        /// </summary>
        private object _value;
        #endregion

        #region Properties
        [DataMember]
        [System.ComponentModel.Browsable(true)]
        public string Name { get; set; }
        [DataMember]
        [System.ComponentModel.Browsable(true)]
        public object Value
        {
            get { return _value; }
            // Matches the exact runtime type, so a long, double or float is rejected rather than
            // converted; for example, 5L throws an ArgumentException whose message is
            // System.Int64.
            set
            {
                if (value == null)
                {
                    ValueType = FeatureValueType.Null;
                    _value = null; 
                    return;
                }
                if (value is String)
                {
                    SetString((string)value);
                    return;
                }
                if(value is int)
                {
                    SetInt((int)value);
                    return;
                }
                if(value is bool)
                {
                    SetBoolean((bool)value);
                    return;
                }
                if(value is DateTime)
                {
                    SetDateTime((DateTime)value);
                    return;
                }
                if(value is decimal)
                {
                    SetDecimal((decimal)value);
                    return;
                }
                throw new ArgumentException(value.GetType().FullName);
            }
        }

        /// <summary>
        /// Not a data member; it is set again whenever a serializer assigns Value through the
        /// setter above.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.Browsable(false)]
        public FeatureValueType ValueType { get; private set; }
        #endregion

        #region Constructor
        public Feature()
        {
            // Goes through the setter so a new Feature starts with ValueType Null.
            Value = null;
        }
        #endregion

        #region Get/Set value
        /// <summary>
        /// Unlike the typed getters it has no Null case, so it needs a non-null Value; any stored
        /// type is converted to text.
        /// </summary>
        public string GetString()
        {
            return Value.ToString();
        }
        /// <summary>
        /// Null yields 0, and any other non-Int type throws with a message naming the stored and
        /// requested types. The decimal, DateTime and boolean getters follow the same pattern with
        /// their own defaults.
        /// </summary>
        public int GetInt()
        {
            if (ValueType == FeatureValueType.Null)
                return 0;
            if (ValueType != FeatureValueType.Int)
                throw new ArgumentException(string.Format(Resources.WrongValue, ValueType, FeatureValueType.Int));
            return (int)Value;
        }
        public decimal GetDecimal()
        {
            if (ValueType == FeatureValueType.Null)
                return 0;
            if (ValueType != FeatureValueType.Decimal)
                throw new ArgumentException(string.Format(Resources.WrongValue, ValueType, FeatureValueType.Decimal));
            return (decimal)Value;
        }
        public DateTime GetDateTime()
        {
            // Null yields DateTime.MinValue, the value of new DateTime().
            if (ValueType == FeatureValueType.Null)
                return new DateTime();
            if (ValueType != FeatureValueType.DateTime)
                throw new ArgumentException(string.Format(Resources.WrongValue, ValueType, FeatureValueType.DateTime));
            return (DateTime)Value;
        }
        public bool GetBoolean()
        {
            if(ValueType == FeatureValueType.Null)
                return false;            
            if (ValueType != FeatureValueType.Boolean)
                throw new ArgumentException(string.Format(Resources.WrongValue, ValueType, FeatureValueType.Boolean));
            return (bool)Value;
        }

        /// <summary>
        /// The typed setters bypass the Value dispatcher and write the field and the type directly.
        /// </summary>
        public void SetInt(int value)
        {
            ValueType = FeatureValueType.Int;
            _value = value;
        }
        public void SetString(string value)
        {
            ValueType = FeatureValueType.String;
            _value = value;
        }
        public void SetDecimal(decimal value)
        {
            ValueType = FeatureValueType.Decimal;
            _value = value;
        }
        public void SetDateTime(DateTime value)
        {
            ValueType = FeatureValueType.DateTime;
            _value = value;
        }
        public void SetBoolean(bool value)
        {
            ValueType = FeatureValueType.Boolean;
            _value = value;
        }
        #endregion

        #region Methods
        public override void AppendData(StringBuilder sb)
        {
            base.AppendData(sb);
            sb.Append(Code);
            sb.Append("=");
            // Invariant culture makes the hash input the same on every machine; for example,
            // decimal 1.5 becomes "1.5", not "1,5". A null Value gives "Code=;".
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", Value);
            sb.Append(";");
        }
        /// <summary>
        /// Writes the indent, a fixed resource prefix and Name, then a space and the value only
        /// when one is set, ending with a newline.
        /// </summary>
        protected internal override StringBuilder AddInfo(StringBuilder sb, string ident)
        {
            sb.Append(ident);
            sb.Append(Resources.SoftwareLicense_ToString_Ident);
            sb.Append(Name);
            if(Value != null)
            {
                sb.Append(" ");
                sb.Append(Value);
            }
            sb.AppendLine();
            return sb;
        }
        #endregion
    }
}
