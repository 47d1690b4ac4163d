using System;
using System.Collections.Generic;

namespace ALVITIA.Common
{
    /// <summary>
    /// Парсинг аргументов командной строки.
    /// </summary>
    public class CommandLineArgs
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="args">Параметры</param>
        /// <param name="parameterNameComparer">Библиотека сравнения строк. По умолчанию <see cref="StringComparer.OrdinalIgnoreCase"/></param>
        public CommandLineArgs(string[] args, IEqualityComparer<string> parameterNameComparer = null)
        {
            // Keys match case-insensitively unless the caller passes another comparer; the
            // capacity is only a size hint.
            Args = new Dictionary<string, string>(args.Length, parameterNameComparer ?? StringComparer.OrdinalIgnoreCase);

            foreach (var arg in args)
            {
                // Splits on the first '=' or space only, so "/out=a=b" yields key "out" and value
                // "a=b". Empty pieces are dropped, so an empty argument leaves split empty and
                // split[0] throws.
                var split = arg.Split(new[] { '=', ' '}, 2, StringSplitOptions.RemoveEmptyEntries);
                // Leading '-', '\' and '/' are stripped in any mix, so "--log", "/log" and "\log"
                // all give "log".
                var key = split[0].TrimStart('-', '\\', '/');
                // A bare switch stores its own name as its value; Default relies on this to find
                // it.
                var value = (split.Length == 2) ? split[1] : key;
                // Indexer assignment, so a repeated key keeps the last value instead of throwing.
                Args[key] = value;
            }
        }

        /// <summary>
        /// Аргументы
        /// </summary>
        Dictionary<string, string> Args
        {
            get;
            set;
        }

        /// <summary>
        /// Поиск аргументов
        /// </summary>
        /// <param name="key">Ключ параметра</param>
        /// <returns>Значение параметра</returns>
        public string this[string key]
        {
            get
            {
                return this[key, null];
            }
        }

        /// <summary>
        /// Поиск аргументов
        /// </summary>
        /// <param name="key">Ключ параметра</param>
        /// <param name="def">Значение по умолчанию</param>
        /// <returns>Значение параметра</returns>
        public string this[string key, string def]
        {
            get
            {
                var val = String.Empty;
                // Returns def only when the key is absent; a present key with its own name as
                // value returns that name.
                return Args.TryGetValue(key, out val) ? val : def;
            }
        }

        /// <summary>
        /// Поиск параметра по умолчанию. Параметр по умолчанию - это параметр
        /// с <code>value=key</code>.
        /// </summary>
        /// <returns>Ключ параметра.</returns>
        /// <remarks>Используется для того, чтобы различать плагины.</remarks>
        public string Default
        {
            get
            {
                // Dictionary order is not guaranteed, so with several bare switches which one is
                // returned is unspecified.
                foreach ( var arg in Args )
                    if ( arg.Key.Equals(arg.Value, StringComparison.InvariantCultureIgnoreCase) )
                        return arg.Key;

                // Empty string, not null, means no bare switch was given.
                return String.Empty;
            }
        }

        /// <summary>
        /// Входит ли параметр в перечень аргументов
        /// </summary>
        /// <param name="key">Проверяемый параметр</param>
        /// <returns>True, если параметр пренадлежит коллекция</returns>
        public bool Is(string key)
        {
            return Args.ContainsKey(key);
        }

        /// <summary>
        /// Входит ли параметр в перечень аргументов
        /// </summary>
        /// <param name="key">Проверяемый параметр</param>
        /// <returns>True, если параметр не пренадлежит коллекции</returns>
        public bool IsNot(string key)
        {
            return !Is(key);
        }

    }
}
