using BLToolkit.ComponentModel;

using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ItfClasses.Base;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="DiscountType"/>
    /// </summary>
    public class DiscountTypeView : LookupInterfaceView<DiscountType> 
    {
    }
}
