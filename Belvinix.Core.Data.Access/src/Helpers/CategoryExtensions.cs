using System.Globalization;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Access.Helpers
{
    /// <summary>
    /// Методы-расширения категорий
    /// </summary>
    public static class CategoryExtensions
    {
        /// <summary>Имя категории на языке культуры, а если перевода нет - имя по умолчанию</summary>
        public static string GetLocalizedOrDefaultName(this Category category, CultureInfo cultureInfo)
        {
            return LookupInterfaceManager.GetLocalizedOrDefaultName(category, cultureInfo);
        }
    }
}
