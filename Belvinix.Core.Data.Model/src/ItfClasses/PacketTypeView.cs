using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="PacketType"/>
    /// </summary>
    public class PacketTypeView : LookupInterfaceView<PacketType> 
    {
    }
}
