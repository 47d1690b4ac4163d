/*
 * Defines an abstract account stock for a bonus whose category is a bonus type. The constructor
 * installs a fresh bonus type and then accepts changes, so a new bonus starts with no pending
 * edits. The BonusType, Name and Indicator members all read through that category.
 * BlocksClientDelete decides from the delete mode and the amount.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using System;
using Belvinix.Core.Data.Model.Interfaces;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>Бонус</summary>
    public abstract class Bonus : AccountStock, IIndicate
    {
        protected Bonus()
        {
            BonusType = TypeAccessor<BonusType>.CreateInstance();
            AcceptChanges();
        }

        /// <summary>ТипБонуса</summary>
        public BonusType BonusType 
        {
            get
            {
                // The cast throws if StockCategory holds a category of another type.
                return (BonusType)StockCategory;
            }
            set 
            { 
                StockCategory = value;
            } 
        }

        /// <summary>Поле Name у классов-наследников</summary>
        [MapIgnore]
        public override String Name 
        {
            get 
            { 
                // An empty or null type name is replaced by a fallback resource name before
                // formatting.
                return String.Format(Properties.Resources.Bonus_Name_BonusFormat, String.IsNullOrEmpty(BonusType.Name) ? Properties.Resources.NoName2 : BonusType.Name);
            }

            // Assignments are discarded because the name is always derived from the type.
            set 
            { }
        }

        /// <summary>Определяет, препятствует ли бонус удалению клиента</summary>
        public override bool BlocksClientDelete(bool isTotalDelete, DateTime when)
        {
            // A partial delete is always blocked. A total delete is blocked only while the amount
            // is non-zero, so Amount 0 passes and Amount 5 blocks.
            return !isTotalDelete || Amount != 0;
        }

        /// <summary>
        /// Индикатор типа бонуса.
        /// </summary>
        public Indicate Indicator
        {
            get
            {
                return BonusType.Indicator;
            }
            // Assignments are ignored, because the indicator comes from the bonus type.
            set
            {}
        }
    }
}
