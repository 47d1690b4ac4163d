/*
 * Generic contract for an object linked to one object of type T.
 */
namespace Belvinix.Common.PlaceSelection
{
    public interface IHasNextLayerObject<T>
    {
        T NextLayerObject { get; set; }
    }
}
