/*
 * Marks an object that carries an AccountStock as its target, which can be read and set.
 */
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Model.Packets
{
    public interface IHasTargetStock
    {
        AccountStock TargetStock { get; set; }
    }
}
