/*
 * Contract for objects whose integer Id can be read and assigned.
 */
namespace Belvinix.Core.Data.Model.Base
{
    public interface ISetId
    {
        int Id { get; set; }
    }
}
