/*
 * Transliterates Russian Cyrillic text to Latin letters, one character at a time, using a table
 * built once by the static constructor. Characters not in the table are copied unchanged, so mixed
 * text keeps its digits, Latin letters and punctuation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ALVITIA.Common
{
    public static class TranslitHelper
    {
        /// <summary>
        /// Has 66 entries, the upper- and lowercase form of each of 33 letters. Lookup is
        /// case-sensitive. Values are one to three characters long.
        /// </summary>
        private static readonly Dictionary<Char, String> Converter;

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so each letter may be added only once.
        /// </summary>
        static TranslitHelper()
        {
            Converter = new Dictionary<char, string>();
            Converter.Add('А', "A"); Converter.Add('а', "a");
            Converter.Add('Б', "B"); Converter.Add('б', "b");
            Converter.Add('В', "V"); Converter.Add('в', "v");
            Converter.Add('Г', "G"); Converter.Add('г', "g");
            Converter.Add('Д', "D"); Converter.Add('д', "d");
            Converter.Add('Е', "E"); Converter.Add('е', "e");
            // Uppercase letters that map to several characters capitalize only the first one, so
            // "ЩИТ" becomes "ShhIT".
            Converter.Add('Ё', "Yo"); Converter.Add('ё', "yo");
            Converter.Add('Ж', "Zh"); Converter.Add('ж', "zh");
            Converter.Add('З', "Z"); Converter.Add('з', "z");
            Converter.Add('И', "I"); Converter.Add('и', "i");
            Converter.Add('Й', "J"); Converter.Add('й', "j");
            Converter.Add('К', "K"); Converter.Add('к', "k");
            Converter.Add('Л', "L"); Converter.Add('л', "l");
            Converter.Add('М', "M"); Converter.Add('м', "m");
            Converter.Add('Н', "N"); Converter.Add('н', "n");
            Converter.Add('О', "O"); Converter.Add('о', "o");
            Converter.Add('П', "P"); Converter.Add('п', "p");
            Converter.Add('Р', "R"); Converter.Add('р', "r");
            Converter.Add('С', "S"); Converter.Add('с', "s");
            Converter.Add('Т', "T"); Converter.Add('т', "t");
            Converter.Add('У', "U"); Converter.Add('у', "u");
            Converter.Add('Ф', "F"); Converter.Add('ф', "f");
            Converter.Add('Х', "X"); Converter.Add('х', "x");
            Converter.Add('Ц', "Cz"); Converter.Add('ц', "cz");
            Converter.Add('Ч', "Ch"); Converter.Add('ч', "ch");
            Converter.Add('Ш', "Sh"); Converter.Add('ш', "sh");
            Converter.Add('Щ', "Shh"); Converter.Add('щ', "shh");
            // The hard sign maps to two apostrophes and the soft sign to one, so the output can
            // contain quote characters.
            Converter.Add('Ъ', "''"); Converter.Add('ъ', "''");
            Converter.Add('Ы', "Y'"); Converter.Add('ы', "y'");
            Converter.Add('Ь', "'"); Converter.Add('ь', "'");
            Converter.Add('Э', "E'"); Converter.Add('э', "e'");
            Converter.Add('Ю', "Yu"); Converter.Add('ю', "yu");
            Converter.Add('Я', "Ya"); Converter.Add('я', "ya");
        }

        public static String ConvertToTranslit(String text)
        {
            // Both null and empty input return an empty string, never null.
            if (String.IsNullOrEmpty(text))
            {
                return String.Empty;
            }
            // The capacity is only a starting size. Output grows past it when letters expand, as
            // "ж" does to "zh".
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                // "Жук 7" becomes "Zhuk 7": "Ж" expands to two characters, and the space and digit
                // pass through unchanged.
                sb.Append(Converter.ContainsKey(text[i]) ? Converter[text[i]] : text[i].ToString());
            }
            return sb.ToString();
        }
    }
}
