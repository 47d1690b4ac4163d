using System;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Атрибут для типов объектов, свойства которых можно расширять по допсвойствам
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ExtendableAttribute : Attribute{
    }
}
