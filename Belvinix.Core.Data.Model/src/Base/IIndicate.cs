/*
 * Contract for a settable Indicate value; Abonement forwards it from its type.
 */
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Properties;

namespace Belvinix.Core.Data.Model.Base
{
    public interface IIndicate
    {
        /// <summary>
        /// Индикатор для абонемента
        /// </summary>
        Indicate Indicator { get; set; }
    }
}
