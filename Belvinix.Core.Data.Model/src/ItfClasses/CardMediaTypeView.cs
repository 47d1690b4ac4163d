using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="CardMediaType"/>
    /// </summary>
    public class CardMediaTypeView : LookupInterfaceView<CardMediaType> 
    {
    }
}
