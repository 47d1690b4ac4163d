using System;

namespace Belvinix.Core.Data.Model.Accounting
{
    /// <summary>
    /// Сток привязан к карте (переносится при замене карты); [Linked(false)] отменяет унаследованный признак
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class LinkedAttribute : Attribute
    {
        public LinkedAttribute() : this(true)
        {
        }

        public LinkedAttribute(bool isLinked)
        {
            Linked = isLinked;
        }

        public bool Linked { get; private set; }

        /// <summary>Привязан ли объект (по атрибуту ближайшего класса)</summary>
        public static bool IsLinked(object obj)
        {
            if (obj == null)
                return false;
            var attr = (LinkedAttribute)GetCustomAttribute(obj.GetType(), typeof(LinkedAttribute), true);
            return attr != null && attr.Linked;
        }
    }
}
