using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="PaidZone"/>
    /// </summary>
    public class PaidZoneView : LookupInterfaceView<PaidZone> 
    {
    }
}
