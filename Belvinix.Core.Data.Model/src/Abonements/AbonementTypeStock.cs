/*
 * Account stock tied to an AbonementType. Its name, tag and time pattern are read from that type,
 * and setters are ignored, so these values follow the type and cannot be set per stock.
 */
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Core.Data.Model.Tariffs;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Model.Abonements
{
    /// <summary>
    /// Сток, привязанный к типу абонемента
    /// </summary>
    public abstract class AbonementTypeStock : AccountStock, IAccountTag, ITag, ITimePattern
    {
        protected AbonementTypeStock()
        {
            // Starts with a fresh type so the delegating getters have something to read, then
            // calls AcceptChanges.
            AbonementType = TypeAccessor<AbonementType>.CreateInstance();
            AcceptChanges();
        }

        public virtual AbonementType AbonementType
        {
            get { return (AbonementType)StockCategory; }
            set { StockCategory = value; }
        }

        [MapIgnore]
        public override string Name
        {
            get
            {
                if (AbonementType != null)
                    return AbonementType.Name;

                // Falls back to a resource error text when no type is set, whereas Abonement
                // returns null in that case.
                return Properties.Resources.DisplayError;
            }
            set { }
        }

        public Tag Tag
        {
            // Uses the type's Tag, while Abonement answers ITag with the type's Tag2.
            get { return AbonementType.Tag; }
            set { }
        }

        TimePattern ITimePattern.TimePattern
        {
            get { return AbonementType.TimePattern; }
            set { }
        }
    }
}
