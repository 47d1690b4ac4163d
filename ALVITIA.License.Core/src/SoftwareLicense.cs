using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using ALVITIA.License.Core.Cryptography;
using ALVITIA.License.Core.Properties;

namespace ALVITIA.License.Core
{
	/// <summary>
	/// Данные лицензии
	/// </summary>
    [DataContract]
	[Serializable]
    public class SoftwareLicense : EntityBase, IProvideHash
	{
        /// <summary>
        /// Apply time starts three days after today's date.
        /// </summary>
        public SoftwareLicense()
        {
            Product = new Product();

            Packets = new List<Packet>();

            ApplyTime = DateTime.Today.AddDays(3);
        }

		///<summary>
		/// Уникальный идентификатор данных лицензии
		///</summary>
        [DataMember]
		public int Id { get; set; }

		/// <summary>
		/// Идентификатор лица, которому предоставляется лицензия
		/// </summary>
        [DataMember]
		public int ContractorId { get; set; }

		/// <summary>
		/// Описание продукта
		/// </summary>
        [DataMember]
		public Product Product { get; set; }

		/// <summary>
		/// Список продаваемых пакетов
		/// </summary>
        [DataMember]
        public List<Packet> Packets { get; set; }

		/// <summary>
		/// Личный ключ, используемый для подписи лицензии
		/// </summary>
        [XmlIgnore]
		public string PrivateHash { get; set; }

		/// <summary>
		/// Текущее состояние лицензии
		/// </summary>
        [DataMember]
		public LifeCycleState State { get; set; }

		/// <summary>
		/// Подпись состояния лицензии
		/// </summary>
        [DataMember]
		public string SecurityHash { get; set; }

		/// <summary>
		/// Открытый ключ, используемый для проверки подписи лицензии
		/// </summary>
        [DataMember]
		public string SecurityKey { get; set; }

		/// <summary>
		/// Дата до которой временно разрешено работать без лицензии
		/// </summary>
        [DataMember]
        [XmlIgnore]
		public DateTime? EndTime { get; set; }

        /// <summary>
        /// XML form of EndTime written with DateTimeFormat and read with any of DateTimeFormats.
        /// Null and empty strings both map to no end time, and the offset is dropped on parse.
        /// </summary>
        [XmlElement(ElementName="EndTime")]
        public string EndTimeXml
        {
            get
            {
                return EndTime == null ? null : EndTime.Value.ToString(DateTimeFormat);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    EndTime = null;
                }
                else
                {
                    EndTime = DateTimeOffset.ParseExact(value, DateTimeFormats, 
                                                        CultureInfo.InvariantCulture, 
                                                        DateTimeStyles.None)
                                            .DateTime;
                }

            }
        }

		/// <summary>
		/// Идентификатор сервера лицензий
		/// </summary>
		[DataMember]
		public int ServerId { get; set; }

        /// <summary>
        /// Подписана ли лицензия сервером
        /// </summary>
        public bool ServerSigned
        {
            // A license counts as server-signed only once the hardware signature is set, which
            // Sign does only when a hardware stamp exists.
            get { return !string.IsNullOrEmpty(HardwareSecurityHash); }
        }

        /// <summary>
        /// Время, начиная с которого вступают в силу параметры лицензии (не используется в данный момент)
        /// </summary>
        [XmlIgnore]
        public DateTime ApplyTime { get; protected internal set; }

        [XmlElement(ElementName = "ApplyTime")]
        public string ApplyTimeXml
        {
            get
            {
                return ApplyTime.ToString(DateTimeFormat);
            }
            set
            {
                // A null or empty value throws here, unlike EndTimeXml.
                ApplyTime = DateTimeOffset.ParseExact(value, DateTimeFormats,
                        CultureInfo.InvariantCulture, DateTimeStyles.None).DateTime;
            }
        }

        /// <summary>
        /// Уникальный код сервера лицензии
        /// </summary>
        public string HardwareCode
        {
            // Stamp, server id and public key joined with "$". Re-signing is needed after any of
            // them changes, or ValidateServerHash fails.
            get { return ServerHardwareStamp + "$" + ServerId + "$" + SecurityKey; }
        }

        /// <summary>
		/// Аппаратный штамп сервера лицензий
		/// </summary>
		[DataMember]
		public string ServerHardwareStamp
		{
			get;
            set;
		}

        /// <summary>
        /// Подпись профиля хэширования ключа защиты сервера
        /// </summary>
        [DataMember]
        public string HardwareSecurityHash { get; set; }

        public string LicenseStateHash { get; set; }
        

        public string ServerSecurityHash { get; set; }

        /// <summary>
        /// Хозяин объекта
        /// </summary>
        [XmlIgnore]
        public object Owner { get; set; }

        /// <summary>
        /// Возвращает данные элемента
        /// </summary>
        /// <param name="sb">Буффер для записи данных элемента</param>
        public override void AppendData(StringBuilder sb)
        {
            base.AppendData(sb);
            // This string is what gets signed, so any change to its fields, order, separators or
            // formats breaks every existing signature. A null EndTime adds an empty field.
            sb.Append(SecurityKey).Append("$").AppendFormat(CultureInfo.InvariantCulture, "{0}", EndTime).Append("$").AppendFormat(CultureInfo.InvariantCulture, "{0}", Id).Append("$").AppendFormat(CultureInfo.InvariantCulture, "{0}", ContractorId).Append("$").Append(ApplyTime.ToString(DateTimeFormat)).Append("$");

            // The server id is added only when positive, so zero and negative ids sign the same
            // way.
            if (ServerId > 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", ServerId).Append("$");
            }
            
            if (ServerSigned)
            {
                // The stamp is added only once HardwareSecurityHash exists. Signing with a new
                // stamp therefore covers different data than a later check does.
                sb.Append(ServerHardwareStamp).Append("$").Append(ServerSecurityHash).Append("$");
            }

            Product.AppendData(sb);
            Packets.AppendData(sb);
        }

        public void Validate()
        {
            // On failure, the text signed when the license was signed is put next to the text
            // built now, so the fields that changed can be found.
            if (!CryptographyHelper.VerifySignature(this, SecurityHash, SecurityKey))
            {
                var sb = new StringBuilder();
                sb.AppendLine(Resources.SoftwareLicense_Validate_Corrupted);
                sb.AppendLine(Resources.SoftwareLicense_Validate_Saved_profile_);
                sb.AppendLine(LicenseHashProfile);
                sb.AppendLine(Resources.SoftwareLicense_Validate_Current_profile_);
                AppendData(sb);
                throw new LicenseException(sb.ToString());
            }

            if (!ValidateServerHash())
            {
                throw new LicenseException(Resources.SoftwareLicense_Validate_ServerCorrupted);
            }
        }

        private bool ValidateServerHash()
        {
            if (!ServerSigned) return true;

            return CryptographyHelper.VerifySignature(HardwareCode, HardwareSecurityHash, SecurityKey);
        }

        /// <summary>
        /// Подписывает структуру данных ключом защиты
        /// </summary>
        /// <param name="privateKey">Личный ключ для подписи</param>
        /// <param name="securityKey">Открытый ключ для проверки подписи</param>
        public void Sign(string privateKey, string securityKey)
		{
			// The public key is set first because AppendData includes it in the signed data.
			SecurityKey = securityKey;

		    if (!string.IsNullOrWhiteSpace(ServerHardwareStamp))
		    {
		        // Must run before the main signature, since ServerSigned, and so AppendData,
		        // depends on HardwareSecurityHash.
		        HardwareSecurityHash = CryptographyHelper.GetSigniture(HardwareCode, privateKey);
		    }

			SecurityHash = CryptographyHelper.GetSigniture(this, privateKey);

            var sb = new StringBuilder();
            AppendData(sb);
            // Kept only as a diagnostic copy of the signed text for Validate's error message.
            LicenseHashProfile = sb.ToString();
		}

        public string LicenseHashProfile { get; set; }

	    /// <summary>
		/// Подписывает структуру данных ключом защиты
		/// </summary>
		/// <param name="keyPair">Пара ключей защиты</param>
		public void Sign(KeyPair keyPair)
		{
			Sign(keyPair.PrivateKeyString, keyPair.PublicKeyString);
		}

        /// <summary>
        /// Имя продукта
        /// </summary>
        [XmlIgnore]
        public string ProductName
        {
            get { return Product.Name ?? Product.Code; }
        }

        protected internal override StringBuilder AddInfo(StringBuilder sb, string ident)
        {
            sb.AppendFormat("{0} (# {1})", Product.Name ?? Product.Code, Id);
            sb.AppendLine();

            if (EndTime != null)
            {
                sb.AppendFormat(Resources.SoftwareLicense_ToString_EndDateFormat, EndTime.Value);
                sb.AppendLine();
            }

            Product.AddInfo(sb, Resources.SoftwareLicense_ToString_Ident);
            
            if (Packets.Count > 0)
            {
                sb.AppendLine(Resources.SoftwareLicense_ToString_Packets);
                foreach (var packet in Packets)
                {
                    packet.AddInfo(sb, Resources.SoftwareLicense_ToString_Ident);
                }
            }

            return sb;
        }
    }
}
