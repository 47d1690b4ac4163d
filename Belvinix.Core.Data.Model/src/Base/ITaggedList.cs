/*
 * Contract for objects exposing a StockList of Tag items through a getter.
 */
using Belvinix.Core.Data.Model.Packets;

namespace Belvinix.Core.Data.Model.Base
{
    public interface ITaggedList
    {
        StockList<Tag> Tags { get; }
    }
}
