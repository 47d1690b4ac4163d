using Belvinix.Core.Data.Model.Resources;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="LockerType"/>
    /// </summary>
    public class LockerTypeView : ResourceView<LockerType>
    {
    }
}
