/*
 * Describes a card category: the pattern a card code must match, how codes are produced, display
 * and linking settings, and extended data mapped through SerializationMapper. Match tests a code
 * against Pattern, and GetPattern builds such a pattern from a character class and a length spec.
 * CardRegex goes the other way: it parses a GetPattern-shaped pattern back into Signs and a length
 * string, so PatternDescr can show it in readable form and Validate can normalize edited lengths
 * before Regex rebuilds the pattern.
 */
using System;
using System.Text;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.TypeBuilder;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Belvinix.Core.Data.Model.Base;


namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>Медиатип или Категория карт</summary>

    [MapField("TagId", "Tag.Id")]
    public abstract class CardMediaType : Category, ITag
    {
        /// <summary>Ограничения на код карты для данного медиатипа</summary>
        [Parameter("(^[0-9]{5,14}$)")]
        public abstract string Pattern { get; set; }

        [Parameter(CardSellAction.CreateNew)]
        public abstract CardSellAction SellAction { get; set; }

        /// <summary>
        /// Codes are read from the media by default, which is the case IsReadable checks.
        /// </summary>
        [Parameter(CodeEmit.ReadFromMedia)]
        public abstract CodeEmit CodeEmitType { get; set; }

        public abstract string CodePrefix { get; set; }

        public abstract int CodeLength { get; set; }

        [Parameter(false)]
        public abstract bool OneTime { get; set; }

        /// <summary>Формат названия экземпляра при печати</summary>
        [Parameter("{0}")]
        public abstract string DisplayFormat { get; set; }

        [Nullable]
        public abstract int LinkedCategoryId { get; set; }

        [Parameter(CardGenerrateAlgorithm.Test)]
        public abstract CardGenerrateAlgorithm CardGenerrateAlgorithm { get; set; }

        public abstract bool AllwaysGenerate { get; set; }

        public abstract Tag Tag { get; set; }

        [MemberMapper(typeof(SerializationMapper))]
        public abstract CardMediaTypeExtendedData ExtendedData { get; set; }

        /// <summary>Соответвует ли данный код ограничениям медиатипа</summary>
        public bool Match(string code)
        {
            // An empty or missing pattern puts no restriction on the code, so any code, even null,
            // matches.
            if (string.IsNullOrEmpty(Pattern))
            {
                return true;
            }

            // The pattern is compiled on every call; with the default pattern, 12345 matches while
            // 1234 or 12a45 do not. A null code with a non-empty pattern makes IsMatch throw.
            var regex = new Regex(Pattern);

            return regex.IsMatch(code);
        }

        /// <summary>Получить описание патерна в обычной форме</summary>
        [MapIgnore]
        public virtual string PatternDescr
        {
            get
            {
                // Any exception while parsing, such as a pattern without a known character class
                // or without braces, falls back to showing the raw pattern.
                try
                {
                    return new CardRegex(Pattern).ToString();
                }
                catch
                {
                    return Pattern;
                }
            }
        }

        /// <summary>Считывается ли код этой карты с носителя</summary>
        [MapIgnore]
        public bool IsReadable
        {
            get { return CodeEmitType == CodeEmit.ReadFromMedia; }
        }

        /// <summary>Получить патерн в обычной форме</summary>
        public static string GetPattern(Signs signs, string lengths)
        {
            var pattern = new StringBuilder();
            // Builds an anchored group: Digits with lengths 5,14 gives (^[0-9]{5,14}$), the
            // default Pattern, and Digits with empty lengths gives (^[0-9]+$).
            pattern.Append("(^");

            switch (signs)
            {
                case Signs.Digits:
                    pattern.Append("[0-9]");
                    break;
                case Signs.Hex:
                    pattern.Append("[0-9a-fA-F]");
                    break;
                case Signs.AnyLatinAndDigits:
                    pattern.Append("[0-9a-zA-Z]");
                    break;
            }

            if (string.IsNullOrEmpty (lengths))
            {
                pattern.Append("+");
            }
            else
            {
                // Doubled braces in the format put the lengths text inside literal braces; the
                // text is inserted as given.
                pattern.AppendFormat("{{{0}}}", lengths);
            }

            pattern.Append("$)");

            return pattern.ToString();
        }

        [MapIgnore]
        [XmlIgnore]
        public bool DenyMoreThenOneForClient
        {
            // The property is excluded from mapping and XML, so the value persists only through
            // ExtendedData, which must be set.
            get { return ExtendedData.DenyMoreThenOneForClient; }
            set { ExtendedData.DenyMoreThenOneForClient = value; }
        }

        /// <summary>
        /// Parsed view of a GetPattern-shaped pattern: Signs holds the character class and
        /// LengthsAsString holds the text between the first braces.
        /// </summary>
        public class CardRegex
        {
            public CardRegex()
            {
            }

            public CardRegex(string regex)
            {
                // Parsing assumes GetPattern's layout; a pattern with no known class makes
                // GetSigns throw.
                Signs = GetSigns(regex);
                LengthsAsString = GetLengths(regex);
            }

            public override string ToString()
            {
                return string.Format(Properties.Resources.CardRegex_ToStringFormat,
                    EnumView.GetCaption(Signs),LengthsAsString);
            }

            public Signs Signs { get; set; }

            public string LengthsAsString { get; set; }

            public bool Validate()
            {
                // Accepts one length n or a pair n,m, trims each part and rewrites LengthsAsString
                // in canonical form; for example ' 5 , 14 ' becomes 5,14, and 8, stays 8, with an
                // open upper bound.
                string[] lengths = LengthsAsString.Split(',');

                for (int i = 0; i < lengths.Length; i++)
                {
                    lengths[i] = lengths[i].Trim();
                }

                // More than two comma-separated parts, as in 1,2,3, fails.
                if (lengths.Length == 0 || lengths.Length > 2)
                {
                    return false;
                }
                
                int len = 0;
                int len1 = 0;
                bool success = false;

                if (lengths.Length == 1)
                {
                    // A single length must be a non-negative integer: 7 passes, while -1 or abc
                    // fail.
                    success = int.TryParse(lengths[0], out len) && len >= 0;
                    if (success)
                    {
                        LengthsAsString = len.ToString();
                    }
                }

                if (lengths.Length == 2)
                {
                    // With two parts, the upper bound may be empty; otherwise both must parse, the
                    // lower must be non-negative and must not exceed a positive upper, so 14,5
                    // fails. An upper of 0 counts as open, and 5,0 is rewritten as 5,.
                    success = (int.TryParse(lengths[0], out len) &&
                              int.TryParse(lengths[1], out len1) || string.IsNullOrEmpty(lengths[1])) &&
                              len >= 0 && (len1 <= 0 || len <= len1);

                    if (success)
                    {
                        LengthsAsString = len.ToString() + "," + (len1 > 0 ? len1.ToString() : string.Empty);
                    }
                }

                return success;
            }

            public string Regex
            {
                // Rebuilt from the current Signs and LengthsAsString on every read.
                get { return GetPattern(Signs, LengthsAsString); }
            }

            private Signs GetSigns(string pattern)
            {
                var regex = new Regex(pattern);

                // Tested by substring in the order Digits, Hex, Latin; the hex and Latin classes
                // do not contain the exact text [0-9], so each class matches only its own bracket.
                if (pattern.Contains("[0-9]"))
                {
                    return Signs.Digits;
                }

                if (pattern.Contains("[0-9a-fA-F]"))
                {
                    return Signs.Hex;
                }
                
                if (pattern.Contains("[0-9a-zA-Z]"))
                {
                    return Signs.AnyLatinAndDigits;
                }

                throw new ArgumentException("Invalid pattern argument. Cannot get Signs");
            }

            private string GetLengths(string pattern)
            {
                // Takes the text between the first opening and the first closing brace, so
                // (^[0-9]{5,14}$) yields 5,14. A pattern without braces, such as (^[0-9]+$), makes
                // Substring throw, so PatternDescr shows that pattern raw.
                int beginIndex = pattern.IndexOf('{') + 1;
                int endIndex = pattern.IndexOf('}');

                return pattern.Substring(beginIndex, endIndex - beginIndex);
            }
        }

        /// <summary>Регулярные выражения для медиатипов</summary>
        public enum Signs
        {
            /// <summary>
            /// These captions are what CardRegex.ToString shows through EnumView.GetCaption.
            /// </summary>
            [ALVITIA.Common.Caption.CaptionAttribute("Цифры")]
            Digits,

            [ALVITIA.Common.Caption.CaptionAttribute("16-ричные цифры")]
            Hex,

            [ALVITIA.Common.Caption.CaptionAttribute("Латиница и цифры")]
            AnyLatinAndDigits
        }
    }
}
