/*
 * Holds a flag that limits a client to one card of the media type, and derives the description
 * text from it.
 */
using System.Xml.Serialization;
using Belvinix.Common;
using BLToolkit.TypeBuilder;

namespace Belvinix.Core.Data.Model.Accounting
{
    using Properties;
    /// <summary>
    ///     Расширенные параметры регистрации карт-медиа типов
    /// </summary>
    [XmlType(AnonymousType = true)]
    public abstract class CardMediaTypeExtendedData : CategoryExtendedDataBase
    {
        [Parameter(false)]
        public abstract bool DenyMoreThenOneForClient { get; set; }

        public override string Desctiption
        {
            // When the flag is set, the description is a fixed resource text; otherwise it falls
            // back to the base. The setter discards assignments.
            get
            {
                if (DenyMoreThenOneForClient)
                {
                    return Resources.CardMediaTypeExtendedData_Desctiption_OnePerClient;
                }
                return base.Desctiption;
            }
            set { }
        }

    }
}
