/*
 * Converts enums to and from text using the localized captions of their members. ConvertTo joins
 * the captions of matching values with ", ". ConvertFrom splits that text, maps each caption back
 * to its value through the same name table, and passes a comma-joined list of member names to
 * EnumConverter. The name table is built once per enum type and culture from
 * CaptionAttribute.GetLocalizedCaption and kept in a static locked cache. EnumToString and
 * StringToEnum wrap a fresh converter with the current culture.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ALVITIA.Common.Caption
{
    public class LocalizedEnumConverter : EnumConverter
    {

        #region Public Methods

        public LocalizedEnumConverter(Type type)
            : base( type )
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            Type destinationType)
        {
            Type type = EnumType;

            // Flags is read from the enum itself without inheritance; it decides whether several
            // bits can match in the loop below.
            bool hasFlags = type.GetCustomAttributes( typeof (FlagsAttribute), false ).Length > 0 ? true : false;

            if ( destinationType == typeof (string) )
            {
                string retVal = "";
                // Distinct drops values repeated by aliases, so each value is listed once, in the
                // order Enum.GetValues returns. Example: Flags enum Read=1, Write=2 and input 3
                // give "<Read caption>, <Write caption>".
                foreach ( object o in Enum.GetValues( type ).Cast<object>().Distinct() )
                {
                    // For a Flags enum, every value whose bits are all set in the input is listed;
                    // the zero member is listed only when the input is zero. Non-Flags enums list
                    // only the equal value. The casts to int require an int-based enum.
                    if ( (int) o != 0 && ((int) value & (int) o) == (int) o && hasFlags != false || (int) value == 0 && (int) o == 0 || object.Equals( value, o ) )
                    {
                        // Only fields that carry a CaptionAttribute use the cached caption; others
                        // use the base EnumConverter text. Enum.GetName picks one name when
                        // several members share a value.
                        CaptionAttribute[] attr = (CaptionAttribute[]) (type.GetField( Enum.GetName( type, o ) )).GetCustomAttributes( typeof (CaptionAttribute), true );
                        if ( attr.Length > 0 )
                            retVal += ", " + GetNames( EnumType, culture )[o];
                        else
                            retVal += ", " + base.ConvertTo( context, culture, o, destinationType );
                    }
                }
                // Substring(2) strips the leading ", ". When nothing matched, such as an undefined
                // value of a non-Flags enum, the base conversion handles the value.
                if ( !String.IsNullOrEmpty( retVal ) ) return retVal.Substring( 2 );
            }
            return base.ConvertTo( context, culture, value, destinationType );
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture,
            object value)
        {
            if ( value.GetType() == typeof (String) )
            {
                // Remove any black delimited strings
                string s = (string) value;

                // The split uses exactly ", ", the separator ConvertTo writes, so its own output
                // parses back.
                List<String> names = new List<String>( s.Split( new[] {", "}, StringSplitOptions.RemoveEmptyEntries ) );
                string retVal = "";
                Dictionary<object, string> ep = GetNames( EnumType, culture );
                foreach ( string name in names )
                {
                    foreach ( KeyValuePair<object, string> pair in ep )
                    {
                        if ( pair.Value == name )
                        {
                            // pair.Key.ToString() yields the member name, which EnumConverter can
                            // parse. Example: "Lesen, Schreiben" builds ",Read,Write", and
                            // "Read,Write" is passed on after the leading comma is removed.
                            // Captions that match nothing are dropped; when none match, the
                            // original text goes to the base converter.
                            retVal += "," + pair.Key.ToString();
                            break;
                        }
                    }
                }
                if ( retVal.Length > 0 ) return base.ConvertFrom( context, culture, retVal.Substring( 1 ) );
            }

            return base.ConvertFrom( context, culture, value );
        }

        private static readonly Dictionary<Type, Dictionary<CultureInfo, Dictionary<object, string>>> _names =
            new Dictionary<Type, Dictionary<CultureInfo, Dictionary<object, string>>>();

        
        /// <summary>
        /// Builds and reads the table under one lock. A null culture becomes the current thread
        /// culture before it is used as the key, so null and the current culture share an entry.
        /// </summary>
        private static Dictionary<object, string> GetNames(Type type, CultureInfo cultureInfo)
        {
            Dictionary<object, string> d;
            lock ( _names )
            {
                Dictionary<CultureInfo, Dictionary<object, string>> n;
                if ( !_names.TryGetValue( type, out n ) )
                {
                    _names[type] = n = new Dictionary<CultureInfo, Dictionary<object, string>>();
                }

                if ( cultureInfo == null )
                    cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;

                if ( !n.TryGetValue( cultureInfo, out d ) )
                {
                    d = new Dictionary<object, string>();
                    foreach ( object ob in Enum.GetValues( type ) )
                    {
                        // For a value shared by several members, Enum.GetName returns one of the
                        // names, so those members share one caption.
                        var field = type.GetField( Enum.GetName( type, ob ) );
                        string name = CaptionAttribute.GetLocalizedCaption( cultureInfo, field );

                        // When GetLocalizedCaption fell back to the field name, ob.ToString() is
                        // stored instead; for an aliased value the two can differ.
                        if ( field.Name.Equals( name ) )
                            name = ob.ToString();
                        d[ob] = name;

                    }
                    n[cultureInfo] = d;
                }
            }
            return d;
        }

        #endregion

        /// <summary>
        /// ConvertTo without a context uses CultureInfo.CurrentCulture, so the captions follow the
        /// calling thread's culture.
        /// </summary>
        public static string EnumToString(object from)
        {
            LocalizedEnumConverter converter = new LocalizedEnumConverter( from.GetType() );

            return ((string) converter.ConvertTo( from, typeof (string) ));
        }

        /// <summary>
        /// Parses captions in the current culture; the base EnumConverter throws when the text
        /// cannot be parsed into T.
        /// </summary>
        public static T StringToEnum<T>(string value)
        {
            LocalizedEnumConverter converter = new LocalizedEnumConverter( typeof (T) );

            return (T) converter.ConvertFromString( (ITypeDescriptorContext) null, value );
        }

    }
}
