using BLToolkit.ComponentModel;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ItfClasses.Base;
using Belvinix.Core.Data.Model.MoneyStocks;

namespace Belvinix.Core.Data.Model.ItfClasses
{
    /// <summary>
    /// Обертка над LookupInterface для <see cref="BonusType"/>
    /// </summary>
    public class BonusTypeView : LookupInterfaceView<BonusType> 
    {
    }
}
