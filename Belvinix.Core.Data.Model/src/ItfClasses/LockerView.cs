using Belvinix.Core.Data.Model.Resources;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface. 
    /// </summary>
    public class LockerView : LookupInterfaceView<Locker>
    {

    }
}
