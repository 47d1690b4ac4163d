/*
 * Holds one export snapshot: the period From and To, option flags and the export time. It also
 * holds flat lists of organizations, clients, service points, categories, printers, checks, pay
 * types and operations. The nested types refer to each other only through plain integer ids such
 * as OrganizationId or CheckId, and nothing here checks that those ids match. Scalar members carry
 * XmlAttribute for XmlSerializer and DataMember for DataContractSerializer, so the same object can
 * go out through either. Stock type descriptions are not stored per instance; they are derived
 * from the StockName enum into a shared cache.
 */
namespace Belvinix.Common.Export
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    using ALVITIA.Common.Caption;

    [DataContract]
    public class SkiExportData
    {
        /// <summary>
        /// These are the bounds of the exported period. This class keeps them as given and does not
        /// compare or apply them.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public DateTime From;
        [XmlAttribute]
        [DataMember]
        public DateTime To;
        /// <summary>
        /// Grouped, InternalsIgnored and IsOperation are only recorded with the data. Nothing in
        /// this class filters or groups the lists by them.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public bool Grouped;
        [XmlAttribute]
        [DataMember]
        public bool InternalsIgnored;
        [XmlAttribute]
        [DataMember]
        public bool IsOperation;
        [XmlAttribute]
        [DataMember]
        public DateTime ExportTime;

        /// <summary>
        /// These list fields have no initializer, so they stay null until the export code assigns
        /// them. The same holds for the Checks and CheckPayTypes properties.
        /// </summary>
        [DataMember]
        public List<Organization> Organizations;
        [DataMember]
        public List<Client> Clients;
        [DataMember]
        public List<Operation> Operations;
        [DataMember]
        public List<ServicePoint> ServicePoints;
        [DataMember]
        public List<Category> Categories;

        [DataMember]
        public List<Printer> Printers;

        /// <summary>
        /// This lazily built cache is shared by every SkiExportData instance. It stays null until
        /// the first read of StockTypeDescriptions, and after that it is kept for the life of the
        /// process and never rebuilt.
        /// </summary>
        static List<StockTypeDescription> _stockTypeDescriptions;
        /// <summary>
        /// Get-only property: each read gives a copy of the shared list, so the entries a
        /// serializer adds on deserialization do not reach the shared list.
        /// </summary>
        [DataMember]
        /// <summary>
        /// <para>Получает описание типов учетов (StockName).</para>
        /// </summary>
        public List<StockTypeDescription> StockTypeDescriptions
        {
            get
            {
                if (_stockTypeDescriptions == null)
                {
                    _stockTypeDescriptions = new List<StockTypeDescription>();
                    // Enum.GetValues lists a value once per name, so Distinct drops names that
                    // share one numeric value. Each value therefore gets at most one description.
                    foreach (StockName stockType in Enum.GetValues(typeof(StockName)).Cast<StockName>().Distinct())
                    {
                        var isGood = stockType.IsGood();
                        var isPay = stockType.IsPay();
                        var isClassification = stockType.IsClassification();
                        // Values that are neither goods, payment nor classification are left out.
                        // A value may set more than one of the three flags, and IsCategory takes
                        // the IsClassification result.
                        if (isGood || isPay || isClassification)
                        {
                            _stockTypeDescriptions.Add(new StockTypeDescription
                            {
                                StockType = stockType,
                                IsCategory = isClassification,
                                IsGood = isGood,
                                IsPay = isPay,
                                Measure = stockType.Measure(),
                                Caption = LocalizedEnumConverter.EnumToString(stockType)
                            });
                        }
                    }
                }

                return new List<StockTypeDescription>(_stockTypeDescriptions);
            }
        }

        [DataMember]
        public List<Check> Checks { get; set; }
        [DataMember]
        public List<CheckPayType> CheckPayTypes { get; set; }

        /// <summary>
        /// Each row describes one StockName value kept by the StockTypeDescriptions getter. The
        /// three flags repeat the extension method results, Measure comes from the Measure
        /// extension and Caption from the localized enum name.
        /// </summary>
        [DataContract]
        public class StockTypeDescription
        {
            [XmlAttribute]
            [DataMember]
            public StockName StockType;
            [XmlAttribute]
            [DataMember]
            public bool IsCategory;
            [XmlAttribute]
            [DataMember]
            public bool IsGood;
            [XmlAttribute]
            [DataMember]
            public bool IsPay;
            [XmlAttribute]
            [DataMember]
            public string Measure;
            [XmlAttribute]
            [DataMember]
            public string Caption;
        }

        /// <summary>
        /// Organization and Client both derive from this class. Because the base is also a
        /// DataContract, both serializers write Id and Type for each of them.
        /// </summary>
        [DataContract]
        public class ContractorBase
        {
            [XmlAttribute]
            [DataMember]
            public int Id;
            [XmlAttribute]
            [DataMember]
            public SuperAccountType Type;
        }

        [DataContract]
        public class Organization : ContractorBase
        {
            [XmlAttribute]
            [DataMember]
            public string Name;
        }

        /// <summary>
        /// Client uses auto-properties where Organization uses fields, and both serializers handle
        /// either form. Birthday is a non-nullable DateTime, so a client without one is written
        /// with the type's default value.
        /// </summary>
        [DataContract]
        public class Client : ContractorBase
        {
            [XmlAttribute]
            [DataMember]
            public bool IsStuff { get; set; }
            [XmlAttribute]
            [DataMember]
            public string FirstName { get; set; }
            [XmlAttribute]
            [DataMember]
            public string LastName { get; set; }
            [XmlAttribute]
            [DataMember]
            public string SecondName { get; set; }
            [XmlAttribute]
            [DataMember]
            public string Info { get; set; }
            [XmlAttribute]
            [DataMember]
            public string Passport { get; set; }
            [XmlAttribute]
            [DataMember]
            public string DrivingLicence { get; set; }
            [XmlAttribute]
            [DataMember]
            public string ArmyPassport { get; set; }
            [XmlAttribute]
            [DataMember]
            public string Document { get; set; }
            [XmlAttribute]
            [DataMember]
            public string Phone { get; set; }
            [XmlAttribute]
            [DataMember]
            public string Address { get; set; }
            [XmlAttribute]
            [DataMember]
            public string Email { get; set; }
            [XmlAttribute]
            [DataMember]
            public DateTime Birthday { get; set; }
            [XmlAttribute]
            [DataMember]
            public bool IsVip { get; set; }
        }

        [DataContract]
        public class ServicePoint
        {
            [XmlAttribute]
            [DataMember]
            public int Id;
            [XmlAttribute]
            [DataMember]
            public int OrganizationId;
            [XmlAttribute]
            [DataMember]
            public string Name;
            [XmlAttribute]
            [DataMember]
            public bool IsInternal;
            [XmlAttribute]
            [DataMember]
            public ServicePointType Type;
        }

        [DataContract]
        public class Category
        {
            [XmlAttribute]
            [DataMember]
            public int Id;
            [XmlAttribute]
            [DataMember]
            public string Name;
            [XmlAttribute]
            [DataMember]
            public string NN;
            [XmlAttribute]
            [DataMember]
            public StockName StockType;
        }

        /// <summary>
        /// One transaction at TransTime, carrying organization, service point, printer, check and
        /// check line ids together with register and shift numbers. Its entries sit in five
        /// separate lists: Sell, Pay, Return, Income and Outcome.
        /// </summary>
        [DataContract]
        public class Operation
        {
            [XmlAttribute]
            [DataMember]
            public int OrganizationId;
            [XmlAttribute]
            [DataMember]
            public int ServicePointId;
            [XmlAttribute]
            [DataMember]
            public int PrinterId;

            [XmlAttribute]
            [DataMember]
            public int Id { get; set; }
            [XmlAttribute]
            [DataMember]
            public DateTime TransTime { get; set; }
            [XmlAttribute]
            [DataMember]
            public int CheckDetailId { get; set; }
            [XmlAttribute]
            [DataMember]
            public int CheckId { get; set; }
            [XmlAttribute]
            [DataMember]
            public int CheckNumber { get; set; }
            [XmlAttribute]
            [DataMember]
            public int PosShift { get; set; }
            [XmlAttribute]
            [DataMember]
            public int PosNumber { get; set; }

            /// <summary>
            /// The initializers give empty lists to objects built with new. DataContractSerializer
            /// runs neither initializers nor constructors, so after such deserialization a list
            /// absent from the input stays null.
            /// </summary>
            [DataMember]
            public List<Entry> Sell = new List<Entry>();
            [DataMember]
            public List<Entry> Pay = new List<Entry>();
            [DataMember]
            public List<Entry> Return = new List<Entry>();
            [DataMember]
            public List<Entry> Income = new List<Entry>();
            [DataMember]
            public List<Entry> Outcome = new List<Entry>();

            /// <summary>
            /// One line of an operation: an amount of a stock type within a category, plus a client
            /// id and a code.
            /// </summary>
            [DataContract]
            public class Entry
            {
                [XmlAttribute]
                [DataMember]
                public int CategoryId;
                [XmlAttribute]
                [DataMember]
                public StockName StockType;
                [XmlAttribute]
                [DataMember]
                public decimal Amount;
                [XmlAttribute]
                [DataMember]
                public int ClientId;
                [XmlAttribute]
                [DataMember]
                public string Code;

                /// <summary>
                /// Only CategoryId and StockType feed the key, so entries that differ only in
                /// Amount, ClientId or Code get equal keys. Each step multiplies by 33 (a shift by
                /// five plus the value itself) and then XORs in the next value, because addition
                /// binds tighter than ^. Large ids make the int overflow and wrap in an unchecked
                /// context.
                /// </summary>
                public int GetKey()
                {
                    var hash = CategoryId;
                    // The seed is CategoryId itself, so this step mixes it in a second time. For
                    // CategoryId 1: 33 ^ 1 = 32. If StockType's int value is 2, the next step
                    // gives 32 * 33 = 1056, and 1056 ^ 2 = 1058.
                    hash = (hash << 5) + hash ^ CategoryId;
                    hash = (hash << 5) + hash ^ (int)StockType;
                    return hash;
                }
            }
        }

        /// <summary>
        /// A receipt with its register number, shift, number, status and error fields. Details and
        /// Pays hold its lines and payments, and each of those also carries its own CheckId as a
        /// plain int.
        /// </summary>
        [DataContract]
        public class Check
        {
            [XmlAttribute]
            [DataMember]
            public int PosNumber;
            [XmlAttribute]
            [DataMember]
            public int CheckId;
            [XmlAttribute]
            [DataMember]
            public int PosShift;
            [XmlAttribute]
            [DataMember]
            public int Number;
            [XmlAttribute]
            [DataMember]
            public int Status;
            [XmlAttribute]
            [DataMember]
            public string Code;
            [XmlAttribute]
            [DataMember]
            public int TypeCode;
            [XmlAttribute]
            [DataMember]
            public int ErrorCode;
            [XmlAttribute]
            [DataMember]
            public string ErrorText;
            [XmlAttribute]
            [DataMember]
            public DateTime Time;

            [DataMember]
            public List<CheckDetail> Details;
            [DataMember]
            public List<CheckPay> Pays;

            /// <summary>
            /// The constructor gives both lists as empty rather than null for checks built with
            /// new. The DataContractSerializer caveat noted for Operation's lists applies here too.
            /// </summary>
            public Check()
            {
                Details = new List<CheckDetail>();
                Pays = new List<CheckPay>();
            }
        }

        [DataContract]
        public class CheckDetail
        {
            [XmlAttribute]
            [DataMember]
            public int CheckDetailId;
            [XmlAttribute]
            [DataMember]
            public int CheckId;
            [XmlAttribute]
            [DataMember]
            public string Code;
            [XmlAttribute]
            [DataMember]
            public string Text;
            [XmlAttribute]
            [DataMember]
            public decimal Price;
        }

        /// <summary>
        /// A payment inside a check. The pay type, the check and the paying client are held only as
        /// int ids, so renumbering any of them means updating every list that uses it.
        /// </summary>
        [DataContract]
        public class CheckPay
        {
            [XmlAttribute]
            [DataMember]
            public int CheckPayTypeId;
            [XmlAttribute]
            [DataMember]
            public int CheckId;
            [XmlAttribute]
            [DataMember]
            public decimal Amount;
            [XmlAttribute]
            [DataMember]
            public int PayerClientId;
        }

        /// <summary>
        /// Describes a payment method. ProcessingType and ProcessingName are stored as separate
        /// members, and nothing here keeps the name in step with the enum value.
        /// </summary>
        [DataContract]
        public class CheckPayType
        {
            [XmlAttribute]
            [DataMember]
            public int CheckPayTypeId;
            [XmlAttribute]
            [DataMember]
            public string Name;
            [XmlAttribute]
            [DataMember]
            public bool IsFiscal;
            [XmlAttribute]
            [DataMember]
            public int PrinterCode;
            [XmlAttribute]
            [DataMember]
            public ProcessingType ProcessingType;
            [XmlAttribute]
            [DataMember]
            public string ProcessingName;
            [XmlAttribute]
            [DataMember]
            public bool IsSystem;
            [XmlAttribute]
            [DataMember]
            public bool NoReturn;
        }

        /// <summary>
        /// Operation.PrinterId and this PrinterId are plain ints that nothing in these types links.
        /// The export code must keep them in step.
        /// </summary>
        [DataContract]
        public class Printer
        {
            [XmlAttribute]
            [DataMember]
            public int PrinterId;
            [XmlAttribute]
            [DataMember]
            public string Name;
            [XmlAttribute]
            [DataMember]
            public string VendorNumber;
            [XmlAttribute]
            [DataMember]
            public string RegistrationNumber;
            [XmlAttribute]
            [DataMember]
            public int OwnerId;
            [XmlAttribute]
            [DataMember]
            public bool Active;
            [XmlAttribute]
            [DataMember]
            public string Model;
            [XmlAttribute]
            [DataMember]
            public int PosNumber;
        }
    }
}
