/*
 * Card-code helpers that forward to the ALVITIA library's CardHelper, filling in the allowed
 * length and truncation symbols from Configuration<GlobalConfiguration, EmptyConfig>.Global. Card
 * names are built by string.Format from the configured CardNameFormat. GetNextCardName hands out
 * sequential names from the LastCardNumber counter held in that same global configuration and
 * persists the counter after each name. BeginCardNameGeneration drops the cached global
 * configuration so the next read reloads the counter from the database, and EndCardNameGeneration
 * writes the cached configuration back.
 */
using System;
using ALVITIA.Common.CardStuff;

namespace Belvinix.Common.Misc
{
    /// <summary>
    /// Thin wrappers over the ALVITIA card helper that supply length, truncation and name format
    /// from the shared global configuration.
    /// </summary>
    public static class CardHelper
    {
        /// <summary>
        /// Uses an invariant, case-insensitive comparison, so "ab12" and "AB12" are the same; a
        /// null code1 throws NullReferenceException, while a null code2 simply gives false.
        /// </summary>
        public static bool Same(string code1, string code2)
        {
            return code1.Equals(code2, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string Trunc(string cardCode)
        {
            return ALVITIA.Common.CardStuff.CardHelper.Trunc(cardCode, Configuration<GlobalConfiguration, EmptyConfig>.Global.CardTruncateSymbols);
        }

        public static bool Validate(string cardCode)
        {
            return ALVITIA.Common.CardStuff.CardHelper.Validate(cardCode, Configuration<GlobalConfiguration, EmptyConfig>.Global.AllowedCardLength, Configuration<GlobalConfiguration, EmptyConfig>.Global.CardTruncateSymbols);
        }

        /// <summary>
        /// Validates a format by actually formatting it: string.Format throws FormatException for
        /// malformed braces or an index above {1}, and that exception text becomes the message. For
        /// example, format "{0}-{1}" with 5 and "AB" gives true and message "5-AB".
        /// </summary>
        public static bool IsCardNameFormatValid(string format, int number, string card, out string message)
        {
            try
            {
                message = GetCardName(format, number, card);
                return true;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary> Проверяет, валидна ли сформированная строка типа {0}-{1} </summary>
        /// <param name="number">Номер</param>
        /// <param name="card">Карта</param>
        /// <param name="message">Сообщение об ошибке</param>
        public static bool IsCardNameFormatValid(int number, string card, out string message)
        {
            return IsCardNameFormatValid(Configuration<GlobalConfiguration, EmptyConfig>.Global.CardNameFormat, number, card, out message);
        }

        /// <summary> Возвращает строку типа {0}-{1} </summary>
        /// <param name="format">Формат</param>
        /// <param name="number">Номер</param>
        /// <param name="card">Карта</param>
        public static string GetCardName(string format, int number, string card)
        {
            return string.Format(format, number, card);
        }

        /// <summary> Возвращает строку типа {0}-{1} </summary>
        /// <param name="number">Номер</param>
        /// <param name="card">Карта</param>
        public static string GetCardName(int number, string card)
        {
            return GetCardName(Configuration<GlobalConfiguration, EmptyConfig>.Global.CardNameFormat, number, card);
        }

        /// <summary>
        /// The current counter value is used before it is incremented, so with LastCardNumber 7 and
        /// format "{0}-{1}" the call returns "7-X" and stores 8. Each call saves the whole global
        /// configuration to the database.
        /// </summary>
        public static string GetNextCardName(string card)
        {
            string name = GetCardName(Configuration<GlobalConfiguration, EmptyConfig>.Global.LastCardNumber, card);
            Configuration<GlobalConfiguration, EmptyConfig>.Global.LastCardNumber++;
            Configuration<GlobalConfiguration, EmptyConfig>.SaveGlobal();
            return name;
        }

        /// <summary>
        /// Only clears the cache; the configuration is reloaded from the database on the next read
        /// of Global.
        /// </summary>
        public static void BeginCardNameGeneration()
        {
            Configuration<GlobalConfiguration, EmptyConfig>.ResetGlobal();
        }
        
        public static void EndCardNameGeneration()
        {
            Configuration<GlobalConfiguration, EmptyConfig>.SaveGlobal();
        }

        public static string CodeConvert(string code, CodeConvert convert, params object[] pars)
        {
            return ALVITIA.Common.CardStuff.CardHelper.CodeConvert(code, convert, pars);
        }
    }
}
