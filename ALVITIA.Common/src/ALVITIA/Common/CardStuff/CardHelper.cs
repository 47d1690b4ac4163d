/*
 * Helpers for card codes: comparing and trimming codes, checking their length against a
 * comma-separated list of allowed lengths, and formatting card names. CodeConvert dispatches a
 * CodeConvert enum value to one private converter between hex, decimal, octal-digit and
 * reader-specific layouts. Most converters return the input unchanged when it fails to parse or
 * has the wrong length, and some throw on bad characters. ConvertAll runs every CodeConvert value
 * over one code and writes a text report with localized enum captions. CodeConvertCaptionAttribute
 * binds those captions to CodeConvertResource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ALVITIA.Common.Caption;

namespace ALVITIA.Common.CardStuff
{
    public static class CardHelper
    {
        /// <summary>
        /// code1 must not be null, since Equals is called on it; a null code2 gives false.
        /// </summary>
        public static bool Same(this string code1, string code2)
        {
            return code1.Equals( code2, StringComparison.InvariantCultureIgnoreCase );
        }

        /// <summary>
        /// Trims whitespace first, then the given characters from both ends only; inner characters
        /// stay. Example: " 00123400 " with "0" gives "1234".
        /// </summary>
        public static string Trunc(string cardCode, string cardTruncateSymbols)
        {
            return cardCode.Trim().Trim( cardTruncateSymbols.ToCharArray() );
        }

        /// <summary>
        /// A null or empty list accepts any code. Entries that are not positive integers are
        /// skipped. Example: list "8,10" and code "0012345678" with "0" truncated leave "12345678",
        /// length 8, so the result is true.
        /// </summary>
        public static bool Validate(string cardCode, string allowedCardLength, string cardTruncateSymbols)
        {
            if ( String.IsNullOrEmpty( allowedCardLength ) )
                return true;

            string[] lengths = allowedCardLength.Split( ',' );
            string truncated = Trunc( cardCode, cardTruncateSymbols );
            int len = truncated.Length;
            foreach ( string sl in lengths )
            {
                int l;
                if ( int.TryParse( sl, out l ) && l > 0 && l == len )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// On success, message holds the formatted name. Formatting errors such as a bad
        /// placeholder are caught and their text goes into message instead.
        /// </summary>
        public static bool IsCardNameFormatValid(string format, int number, string card, out string message)
        {
            try
            {
                message = GetCardName( format, number, card );
                return true;
            }
            catch ( Exception ex )
            {
                message = ex.Message;
                return false;
            }
        }

        public static bool IsCardNameFormatValid(int number, string card, string cardNameFormat, out string message)
        {
            return IsCardNameFormatValid( cardNameFormat, number, card, out message );
        }

        /// <summary>
        /// {0} receives the number and {1} the card. Example: format "{1} #{0}" with 5 and "ABC"
        /// gives "ABC #5". The overload below takes the format last.
        /// </summary>
        public static string GetCardName(string format, int number, string card)
        {
            return string.Format( format, number, card );
        }

        public static string GetCardName(int number, string card, string cardNameFormat)
        {
            return GetCardName( cardNameFormat, number, card );
        }

        #region Сonvert

        /// <summary>
        /// pars is read only by the AxessNG conversions, and values not listed return the code
        /// unchanged. Composite cases apply their steps from the inside out: DecInvertToSy14Type2
        /// turns decimal into hex, reverses the bytes, then converts to Type2.
        /// </summary>
        public static string CodeConvert(this string code, CodeConvert convert, params object[] pars)
        {
            switch ( convert )
            {
                case ALVITIA.Common.CardStuff.CodeConvert.FromSy14ToWiegand26:
                    return FromSy14ToWiegand26( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexInvert:
                    return HexInvert( code );
                case ALVITIA.Common.CardStuff.CodeConvert.SLR700AbaHex:
                    return SLR700AbaHex( code, false );
                case ALVITIA.Common.CardStuff.CodeConvert.SLR700AbaHexInvert:
                    return SLR700AbaHex( code, true );
                case ALVITIA.Common.CardStuff.CodeConvert.HexToASCII:
                    return HexToASCII( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexToSy14:
                    return HexToSy14( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexInvertToSy14:
                    return HexInvertToSy14( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexToSy14Type2:
                    return HexToSy14Type2( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexInvertToSy14Type2:
                    return HexInvertToSy14Type2( code );
                case ALVITIA.Common.CardStuff.CodeConvert.OK5325ToHidProxAba:
                    return OK5325ToHidProxAba( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexToDec10:
                    return HexToDec10( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexInvertToDec10:
                    return HexInvertToDec10( code );
                case ALVITIA.Common.CardStuff.CodeConvert.AxessNG:
                    return AxessNG( code, pars );
                case ALVITIA.Common.CardStuff.CodeConvert.AxessNGInvert:
                    return AxessNGInvert( code, pars );
                case ALVITIA.Common.CardStuff.CodeConvert.First8:
                    return First( code, 8 );
                case ALVITIA.Common.CardStuff.CodeConvert.First8Invert:
                    return HexInvert( First( code, 8 ) );
                case ALVITIA.Common.CardStuff.CodeConvert.HexToDec:
                    return HexToDec( code );
                case ALVITIA.Common.CardStuff.CodeConvert.HexInvertToDec:
                    return HexInvertToDec( code );
                case ALVITIA.Common.CardStuff.CodeConvert.DecToHex:
                    return DecToHex( code );
                case ALVITIA.Common.CardStuff.CodeConvert.DecToHexInvert:
                    return HexInvert( DecToHex( code ) );
                case ALVITIA.Common.CardStuff.CodeConvert.DecToSy14Type2:
                    return HexToSy14Type2( DecToHex( code ) );
                case ALVITIA.Common.CardStuff.CodeConvert.DecInvertToSy14Type2:
                    return HexToSy14Type2( HexInvert( DecToHex( code ) ) );
                case ALVITIA.Common.CardStuff.CodeConvert.First6:
                    return First( code, 6 );
                case ALVITIA.Common.CardStuff.CodeConvert.First6Invert:
                    return HexInvert( First( code, 6 ) );
                case ALVITIA.Common.CardStuff.CodeConvert.Z2ToHidProxAba:
                    return Z2ToHidProxAba( code );
                default:
                    return code;
            }
        }

        /// <summary>
        /// Values that fit in 32 bits get 8 uppercase hex digits, larger ones 16. Example: "255"
        /// gives "000000FF", and "4294967296" gives "0000000100000000". Non-numeric input is
        /// returned unchanged.
        /// </summary>
        private static string DecToHex(string code)
        {
            ulong val;
            if ( ulong.TryParse( code, out val ) )
            {
                if ( val <= 0xffffffffUL )
                    return val.ToString( "X8" );
                return val.ToString( "X16" );
            }
            return code;
        }

        /// <summary>
        /// Codes shorter than length are returned whole.
        /// </summary>
        private static string First(string code, int length)
        {
            if ( code.Length < length )
                return code;
            return code.Substring( 0, length );
        }

        /// <summary>
        /// Media 0 and media below 8 return the code unchanged; media 8 or more reverses the byte
        /// pairs of the AxessNG result.
        /// </summary>
        private static string AxessNGInvert(string code, object[] pars)
        {
            int media = GetAxessNGMedia( pars );
            if ( media == 0 )
                return code;
            return media >= 8 ? HexInvert( AxessNG( code, pars ) ) : code;
        }

        /// <summary>
        /// With media of 8 or more, only the last 8 characters of a longer code are kept. Example:
        /// "0011223344556677" gives "44556677".
        /// </summary>
        private static string AxessNG(string code, object[] pars)
        {
            int media = GetAxessNGMedia( pars );
            if ( media == 0 )
                return code;
            return media >= 8 && code.Length > 8 ? code.Substring( code.Length - 8 ) : code;
        }

        /// <summary>
        /// Only pars[0] is read. Missing, null or non-int parameters default to media 8.
        /// </summary>
        private static int GetAxessNGMedia(object[] pars)
        {
            int media;
            if ( pars == null || pars.Length == 0 || pars[0] == null || pars[0].GetType() != typeof (int) )
                media = 8;
            else
                media = (int) pars[0];
            return media;
        }

        private static string OK5325ToHidProxAba(string code)
        {
            //    Converting the SoftLab-NVT A-bus OK5325 Proximity Card Into H.I.D. ABA Hex Format 

            // Checking for the correct length
            if ( code.Length != 8 )
                return code;

            // The length check leaves exactly 8 characters, which always fit a uint when they are
            // hex; non-hex input is returned unchanged.
            uint num = 0;
            if ( !uint.TryParse( code, NumberStyles.HexNumber, null, out num ) )
                return code;

            // Convert to binary string
            string s2 = String.Format( "{0,32}", Convert.ToString( (long) num, 2 ) ).Replace( ' ', '0' );

            // Strip off the parity uints and Record count
            string s3 = "1" + s2.Substring( 6 );

            // Convert to uint  
            num = Convert.ToUInt32( s3, 2 );

            // Example: "00000001" gives num 1. The top 6 of its 32 bits are dropped and "1" is
            // prefixed, giving a 27-bit value of 2^26+1. In octal that is 400000001, padded to
            // "0000000400000001".
            return String.Format( "{0,16}", Convert.ToString( (long) num, 8 ) ).Replace( ' ', '0' );
        }

        /// <summary>
        /// Skips the first 4 characters, parses the last 8 as hex, shifts left one bit and puts the
        /// parity bit of the low 32 bits in bit 0. The result is written in octal, padded to 16.
        /// Example: "000000000001" gives (1&lt;&lt;1)+1 = 3, so "0000000000000003".
        /// </summary>
        private static string Z2ToHidProxAba(string code)
        {
            //    Converting the SL-NVT 0xE0 Alternate Data Format Into H.I.D. ABA Hex Format 

            // Checking for the correct length
            if ( code.Length != 12 )
                return code;

            ulong num = 0;
            if ( !ulong.TryParse( code.Substring( 4 ), NumberStyles.HexNumber, null, out num ) )
                return code;

            return Convert.ToString( (long) (num << 1) + ParityE( num ), 8 ).PadLeft( 16, '0' );
        }

        /// <summary>
        /// Returns 1 when the low 32 bits hold an odd number of ones, so appending it makes the
        /// total even; higher bits are ignored.
        /// </summary>
        private static int ParityE(ulong Number)
        {
            int parity = 0;
            for ( int Ctr = 0; Ctr < 32; Ctr++ )
                parity += (int) ((Number >> Ctr) & 1);
            return (parity & 1);
        }

        /// <summary>
        /// The complement of ParityE: 1 when the low 32 bits hold an even number of ones.
        /// </summary>
        private static int ParityO(ulong Number)
        {
            return (ParityE( Number ) + 1) & 1;
        }


        /// <summary>
        /// Input is decimal. Only values above 0x7fffffff are rewritten, as 8 hex digits of the low
        /// 32 bits with the bytes reversed when invert is set. Example: "4294967295" gives
        /// "FFFFFFFF", and "2147483649" with invert gives "01000080". Smaller or non-numeric input
        /// is returned unchanged.
        /// </summary>
        private static string SLR700AbaHex(string code, bool invert)
        {
            //    Converting the SoftLab-NVT A-bus PX12/26MORE Card Into H.I.D. ABA Hex Format

            ulong num = 0;

            if ( ulong.TryParse( code, out num ) )
                if ( num > 0x7fffffff )
                {
                    num = num & 0xffffffff;
                    //  magnetic stripe card is used
                    if ( invert )
                        num = ReverceCode( num );
                    code = num.ToString( "X8" );
                }
            return code;
        }

        //  Функция переворота последовательности байтов
        private static ulong ReverceCode(ulong intCode)
        {
            // Swaps the four low bytes and drops everything above bit 31. Example: 0x11223344
            // gives 0x44332211.
            ulong tmp = 0;
            tmp = (intCode & 0xff) << 24;
            tmp |= (intCode & 0xff00) << 8;
            tmp |= (intCode & 0xff0000) >> 8;
            tmp |= (intCode & unchecked((ulong) 0xff000000)) >> 24;

            return tmp;
        }

        /// <summary>
        /// Reverses the order of two-character pairs. Example: "A1B2C3" gives "C3B2A1". Input of
        /// odd length comes back trimmed but otherwise unchanged.
        /// </summary>
        private static string HexInvert(string code)
        {
            code = code.Trim();

            //  Устройства работают только с четным числом символов
            if ( code.Length % 2 != 0 )
                return code;

            //  Формирование новой последовательности
            StringBuilder sb = new StringBuilder( code.Length );
            for ( int i = code.Length; i > 0; i -= 2 )
            {
                sb.Append( code.Substring( i - 2, 2 ) );
            }

            return sb.ToString();
        }

        /// <summary>
        /// byte.Parse throws on a non-hex pair, and ConvertAll records that as an error. Zero bytes
        /// become "\0" characters, which ConvertAll replaces in its report. Example: "4142" gives
        /// "AB".
        /// </summary>
        private static string HexToASCII(string code)
        {
            //    Converting the Hex String to it's ASCII Equivalent
            if ( code.Length % 2 != 0 )
                return code;

            // Conver the Hex String to Byte Array 
            byte[] arrByte = new byte[code.Length / 2];
            for ( int i = 0; i < code.Length; i += 2 )
            {
                string str = code.Substring( i, 2 );
                arrByte[i / 2] = byte.Parse( str, System.Globalization.NumberStyles.HexNumber );
            }
            //    Get the Decoded String - code
            return System.Text.Encoding.ASCII.GetString( arrByte ).ToUpper();
        }

        /// <summary>
        /// Three-bit binary text for each octal digit, indexed by the digit's value.
        /// </summary>
        private static readonly string[] _octs = new[] {"000", "001", "010", "011", "100", "101", "110", "111"};

        /// <summary>
        /// Expects 14 digits from 0 to 7. GetSy14OctalString writes the character at index 13 as
        /// is, then 3 bits per digit from index 12 down to 0, 40 characters in all. After
        /// Substring(16), only digits 7 to 0 remain, 24 bits, with digit 7 the most significant.
        /// </summary>
        private static string FromSy14ToWiegand26(string sy14)
        {
            sy14 = sy14.Trim();

            //  проверка длины
            if ( sy14.Length != 14 )
                return sy14;

            //  магистральные карты не обрабатываем
            if ( sy14.Contains( "8" ) || sy14.Contains( "9" ) )
                return sy14;

            string result;
            try
            {
                string octal = GetSy14OctalString( sy14 );
                octal = octal.Substring( 16 );
                //  Facility code
                string str1 = octal.Substring( 0, 8 );
                //  Card number
                string str2 = octal.Substring( 8 );
                // The first 8 bits form a 3-digit facility number and the last 16 bits a 5-digit
                // card number. Example: "10000000000000" leaves facility 0 and number 1, giving
                // "00000001". Any parse failure returns the input.
                result = string.Format( "{0:000}{1:00000}", Convert.ToByte( str1, 2 ), Convert.ToUInt16( str2, 2 ) );
            }
            catch
            {
                result = sy14;
            }
            return result;
        }

        private static string HexInvertToSy14(string code)
        {
            return HexToSy14( HexInvert( code ) );
        }

        /// <summary>
        /// Pads the value to 40 binary digits, mirrors the bit order, writes the result in octal
        /// padded to 14, and reverses those digits. Example: "1" becomes 2^39, octal "1" followed
        /// by 13 zeros, reversed to "00000000000001". Non-hex input is returned unchanged.
        /// </summary>
        private static string HexToSy14(string code)
        {
            ulong num;

            if ( !ulong.TryParse( code.Trim(), NumberStyles.HexNumber, null, out num ) )
                return code;

            string octal1 = new string( string.Format( "{0,40}", Convert.ToString( (long) num, 2 ) ).Replace( ' ', '0' ).Reverse().ToArray() );
            long binary = Convert.ToInt64( octal1, 2 );
            string octal = new string( string.Format( "{0,14}", Convert.ToString( binary, 8 ) ).Replace( ' ', '0' ).Reverse().ToArray() );
            return octal;
        }

        /// <summary>
        /// A character other than a digit makes Convert.ToInt32 or the table index throw, and
        /// FromSy14ToWiegand26 catches that.
        /// </summary>
        private static string GetSy14OctalString(string str)
        {
            StringBuilder sb = new StringBuilder( str.Length*3 );

            //	Обработка первого символа (отдельно): 0 - 3
            sb.Append( str[13] );

            //	Обработка последующих символов: 4 - 63
            for ( int idx = 12; idx >= 00; idx-- )
            {
                sb.AppendFormat( "{0}", _octs[Convert.ToInt32( str[idx].ToString() )] );
            }
            return sb.ToString();
        }

        private static string HexInvertToSy14Type2(string code)
        {
            return HexToSy14Type2( HexInvert( code ) );
        }

        /// <summary>
        /// Pads the value to 42 binary digits and reads 14 groups of 3 bits from the right, so the
        /// least significant octal digit comes first. Example: "8" (binary 1000) gives
        /// "01000000000000". The unchecked cast keeps the bit pattern of values above
        /// long.MaxValue; only the low 42 bits are read.
        /// </summary>
        private static string HexToSy14Type2(string code)
        {
            ulong num;
            if ( !ulong.TryParse( code.Trim(), NumberStyles.HexNumber, null, out num ) )
                return code;

            string bin = new string( String.Format( "{0,42}", Convert.ToString( unchecked((long) num), 2 ) ).Replace( ' ', '0' ).ToArray() );

            StringBuilder sbr = new StringBuilder( 14 );
            for ( int i = 0; i < 14; i++ )
            {
                int st = bin.Length - (i + 1)*3;
                string p = bin.Substring( st, 3 );
                int n = Convert.ToInt32( p, 2 );
                sbr.Append( n );
            }

            return sbr.ToString();
        }

        private static string HexInvertToDec10(string code)
        {
            return HexToDec10( HexInvert( code ) );
        }

        /// <summary>
        /// Accepts at most 8 hex digits, the uint range, and pads the decimal to 10 digits.
        /// Example: "FF" gives "0000000255". Longer or non-hex input is returned unchanged.
        /// </summary>
        private static string HexToDec10(string code)
        {
            //    Converting the Hex Card to Decimal Card

            uint num;
            if ( !uint.TryParse( code, NumberStyles.HexNumber, null, out num ) )
                return code;

            return string.Format( "{0:0000000000}", num );
        }

        private static string HexInvertToDec(string code)
        {
            return HexToDec( HexInvert( code ) );
        }

        /// <summary>
        /// Accepts up to 16 hex digits and writes plain decimal without padding. Example: "FF"
        /// gives "255".
        /// </summary>
        private static string HexToDec(string code)
        {
            //    Converting the Hex Card to Decimal Card

            ulong num;
            if ( !ulong.TryParse( code, NumberStyles.HexNumber, null, out num ) )
                return code;

            return string.Format( "{0:g0}", num );
        }

        #endregion //  Сonvert

        /// <summary>
        /// The header line shows the code and each parameter through resource formats; Remove then
        /// drops the last character the parameter format appended. One line follows for each
        /// CodeConvert value. An exception is written as "[Error]" plus its message, so one failing
        /// conversion does not stop the report.
        /// </summary>
        public static string ConvertAll(string code, params object[] pars)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat( Resource.CardHelper_ConvertAll_CodeFormat, code );
            foreach ( object par in pars )
                sb.AppendFormat( Resource.CardHelper_ConvertAll_ParamsFormat, par );
            if ( pars.Length > 0 )
                sb.Remove( sb.Length - 1, 1 );
            sb.AppendLine();

            Array convs = Enum.GetValues( typeof (CodeConvert) );
            foreach ( System.Enum c in convs )
            {
                try
                {
                    sb.AppendFormat( Resource.CardHelper_ConvertAll_ResultFormat,
                                     CodeConvert( code, (CodeConvert) c, pars ).Replace( "\0", "<SPECIAL_00>" ),
                                     LocalizedEnumConverter.EnumToString( c ),
                                     c );
                }
                catch ( Exception ex )
                {
                    sb.AppendFormat( Resource.CardHelper_ConvertAll_ResultFormat, "[Error]",
                                     LocalizedEnumConverter.EnumToString( c ), c );
                    sb.Append( " " );
                    sb.Append( ex.Message );
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// A start past the last index returns the whole code. A count of zero or less, or one
        /// running past the end, takes the rest from the start. Example: "ABCDEF" with 2,3 gives
        /// "CDE", with 2,10 gives "CDEF", and with 9,1 gives "ABCDEF".
        /// </summary>
        public static string Substring(string code, int from, int count)
        {
            if ( from > code.Length - 1 )
                return code;

            return count > 0 && from + count <= code.Length ? code.Substring( from, count ) : code.Substring( from );
        }
    }

    /// <summary>
    /// The base text is empty, so the caption comes only from CodeConvertResource under resName.
    /// Without that resource entry, the enum member's name is shown instead.
    /// </summary>
    public class CodeConvertCaptionAttribute : CaptionAttribute
    {
        public CodeConvertCaptionAttribute(string resName) : base( typeof (CodeConvertResource), resName )
        {
        }
    }
}
