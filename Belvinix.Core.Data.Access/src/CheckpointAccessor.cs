using BLToolkit.Data;
using BLToolkit.DataAccess;

using Belvinix.Core.Data.Model.ServicePoints;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Доступ к объектам <see cref="Checkpoint"/> в хранилище данных.
    /// </summary>
    [ExtendedSchema]
    [ObjectBinding(Namespace = "Checkpoint", Types = new[] {typeof (Checkpoint)}), CacheSets(MaxCacheInterval = 3600)]
    public abstract class CheckpointAccessor : ServicePointAccessor<Checkpoint, CheckpointAccessor>
    {
    }
}
