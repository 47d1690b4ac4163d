using System;

namespace Belvinix.Core.Data.Model.Base
{
    /// <summary>
    /// Методы расширий для объекта временного шаблона
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Отменить изменения рамок проката
        /// </summary>
        /// <param name="obj"><see cref="ITimeable"/></param>
        public static void RejectActivationChanges(this ITimeable obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Rejecting changes needs the Stock change tracking, so any other ITimeable is
            // refused.
            var tmp = obj as Stock;
            if (tmp == null)
            {
                throw new ArgumentException("ITimeable is not a stock");
            }

            // All three members are rolled back together so that Start, End and the applied flag
            // stay consistent and the pattern can be applied again.
            tmp.RejectMemberChanges("Start");
            tmp.RejectMemberChanges("End");
            tmp.RejectMemberChanges("IsTimePatternApplied");
        }
    }
}
