using System;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Атрибут для отметки ключевого свойства.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
    public sealed class GlobalKeyAttribute : Attribute
    {
        /// <summary>
        /// Конструктор ключа
        /// </summary>
        public GlobalKeyAttribute()
        {
        }
    }
}
