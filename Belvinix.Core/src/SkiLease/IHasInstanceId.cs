/*
 * Exposes a Guid identifying an instance; output commands are addressed by such ids.
 */
namespace Belvinix.Core.SkiLease
{
    using System;

    public interface IHasInstanceId
    {
        Guid InstanceId { get; }
    }
}
