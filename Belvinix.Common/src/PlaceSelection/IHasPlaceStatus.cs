namespace Belvinix.Common.PlaceSelection
{
    /// <summary>
    /// Lets code read or set a seat's status without knowing the concrete type.
    /// </summary>
    public interface IHasPlaceStatus
    {
        /// <summary>
        /// Статус места
        /// </summary>
        PlaceStatus Status { get; set; }
        /// <summary>
        /// Название типа места
        /// </summary>
        string PlaceTypeName { get; set; }
    }
}
