/*
 * Describes a requested inventory item by category, display name and size, all as strings.
 */
namespace Belvinix.Core.Data.Model.Procat.Reservation
{
    public interface IInventoryDemand
    {
        string Category { get; set; }

        string DisplayName { get; set; }

        string Size { get; set; }
    }
}
