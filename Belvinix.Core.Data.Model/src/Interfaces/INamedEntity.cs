/*
 * Declares a Name property that BLToolkit attributes mark as required, trimmable and capped at 100
 * characters.
 */
using System.ComponentModel;
using BLToolkit.Mapping;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Interfaces
{
    public interface INamedEntity
    {
        [DisplayName("Имя")]
        [MaxLength(100)]
        [Required]
        [MinValue(1)]
        [Trimmable]
        string Name { get; set; }
    }
}
