using Belvinix.Core.Data.Model.ServicePoints;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Доступ к объектам <see cref="CashDesk"/> в хранилище данных.
    /// </summary>
    [ExtendedSchema]
    [ObjectBinding(Namespace = "CashDesk", Types = new[] {typeof (CashDesk)}), CacheSets(MaxCacheInterval = 3600)]
    public abstract class CashDeskAccessor : ServicePointAccessor<CashDesk, CashDeskAccessor>
    {
    }
}
