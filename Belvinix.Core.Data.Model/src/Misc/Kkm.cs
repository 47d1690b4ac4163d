/*
 * Describes a Kkm record as a Stock with a name, vendor and registration numbers, an account link
 * and a PrinterSettings configuration. The KkmId column maps onto Id, and Active starts true.
 * Config is not stored directly: RawConfig carries it through the Config column as XML text,
 * serialized on read and deserialized on write.
 */
using System;
using System.IO;
using System.Xml; 

using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Interfaces;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Common.Misc;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using BLToolkit.Validation;

namespace Belvinix.Core.Data.Model.Misc
{
    [MapField ( "KkmId", "Id" )]
    [Identity ( FieldName = "Id" )]
    public abstract class Kkm : Stock, INamedEntity
    {
        public abstract string Name { get; set; }

        public abstract string VendorNumber { get; set; }

        public abstract string RegistrationNumber { get; set; }

        public abstract int SuperAccountId { get; set; }

        [Parameter ( true )]
        public abstract bool Active { get; set; }

        public abstract string Model { get; set; }

        public abstract int? KassaSostId { get; set; }

        public abstract int PosNumber { get; set; }

        public abstract PrinterSettings Config { get; set; }

        [MapField ( "Config" )]
        public string RawConfig
        {
            get
            {
                // Serializes Config into an in-memory stream, rewinds to position 0 and reads the
                // whole stream back as the XML string stored in the column.
                using ( MemoryStream ms = new MemoryStream ( ) )
                {
                    XmlSerializerHelper.GetSerializer ( TypeAccessor<PrinterSettings>.Type ).Serialize ( ms, Config );
                    ms.Position = 0;
                    return new StreamReader ( ms ).ReadToEnd ();
                }
            }
            set
            {
                try
                {
                    var serializer = XmlSerializerHelper.GetSerializer ( TypeAccessor<PrinterSettings>.Type );
                    var reader = XmlReader.Create ( new StringReader ( value ) );
                    var printerSettings = ( PrinterSettings ) serializer.Deserialize ( reader );

                    // Any deserialization error is caught and a null result is skipped, so text
                    // that cannot be read leaves Config as it was.
                    if ( printerSettings != null )
                    {
                        Config = printerSettings;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Имя аудит сущности ККМ.
        /// </summary>

        public override string GetAuditEntityName()
        {
            return Properties.Resources.Kkm_GetAuditEntityName;
        }
    }
}
