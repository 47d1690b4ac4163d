/*
 * Obsolete subclass of SuperAccount on the same table. Its constructor sets the inherited
 * DiscountCard flag, so each instance built through it starts marked as a card.
 */
using System;

using Belvinix.Core.Data.Model.Accounting;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Misc
{
    /// <summary>
    /// {Obsolete} Consider using SuperAccount
    /// </summary>
    [TableName ( "SuperAccount" )]
    [Obsolete("Consider using SuperAccount")]
    public abstract class DiscountCard : SuperAccount
    {
        protected DiscountCard ( )
        {
            DiscountCard = true;
        }
    }
}
