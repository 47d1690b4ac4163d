/*
 * A packet is a feature whose own value is the limit and whose CurrentState feature holds the
 * amount consumed so far. GetState compares the two according to the value type, and the Usable,
 * Attention, Used and Invalid flags and AddInfo all read its answer. AppendData writes the Id and
 * apply time ahead of the base feature data used for the signature. StorageBase.IncrementPacket
 * advances CurrentState by one for Int and Decimal packets.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using ALVITIA.License.Core.Properties;

namespace ALVITIA.License.Core
{
	/// <summary>
	/// Пакет лицензируемых функций
	/// </summary>
    [DataContract]
	[Serializable]
	public class Packet : Feature
	{
		public Packet()
		{
			// Starts with a fresh Feature as the consumed amount; GetState treats a null
			// CurrentState as Usable.
			CurrentState = new Feature();

			// Defaults to midnight three days from today.
			ApplyTime = DateTime.Today.AddDays(3);
		}

        /// <summary>
		/// Уникальный идентификатор пакета функций
		/// </summary>
        [DataMember]
		[Browsable(false)]
		public int Id { get; set; }

        /// <summary>
        /// Текущее состояние пакета
        /// </summary>
        [DataMember]
        public Feature CurrentState { get; set; }

		/// <summary>
		/// Время, начиная с которого вступают в силу параметры пакета (не используется в данный момент)
		/// </summary>
		[Browsable(false)]
        [XmlIgnore]
		public DateTime ApplyTime { get; protected internal set; }

        /// <summary>
        /// XML form of ApplyTime: it is written with DateTimeFormat and read back by ParseExact
        /// against DateTimeFormats, so a string that matches none of them throws FormatException.
        /// </summary>
        [XmlElement(ElementName="ApplyTime")]
        public string ApplyTimeXml
        {
            get { return ApplyTime.ToString(DateTimeFormat); }
            set
            {
                ApplyTime = DateTimeOffset.ParseExact(value, DateTimeFormats,
                    CultureInfo.InvariantCulture, DateTimeStyles.None).DateTime;
            }
        }

        /// <summary>
        /// Пакет можно использовать
        /// </summary>
        public bool Usable
        {
            get
            {
                var state = GetState();

                // Attention, the near-limit state, still counts as usable.
                return state == PacketState.Usable ||
                        state == PacketState.Attention;
            }
        }

        /// <summary>
        /// Коммерческие функции пакета подошли к концу
        /// </summary>
        public bool Attention
        {
            get
            {
                var state = GetState();

                return state == PacketState.Attention;
            }
        }

        /// <summary>
        /// Коммерческие функции пакета исчерпаны
        /// </summary>
        public bool Used
        {
            get
            {
                // True once the consumed amount reaches the limit or, for string and boolean
                // packets, differs from it.
                return GetState() == PacketState.Unusable;
            }
        }

        public bool Invalid
        {
            get { return GetState() == PacketState.Invalid; }
        }

		/// <summary>
		/// Добавляет в буфер данные пакета, используемые для создания подписи
		/// </summary>
		/// <param name="sb">Буфер для записи данных</param>
		public override void AppendData(StringBuilder sb)
		{
			// Id and ApplyTime go before the base feature data, each followed by '$'; changing
			// this order or these separators changes the signed string.
			sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", Id).Append("$");
			sb.Append(ApplyTime.ToString(DateTimeFormat));
			sb.Append("$");
			
            base.AppendData(sb);
		}

        public PacketState GetState()
        {
            // With no state, or with a state whose value type differs from the packet's, there is
            // nothing to compare, so the packet counts as usable.
            if (CurrentState == null) return PacketState.Usable;

            if (ValueType != CurrentState.ValueType)
                return PacketState.Usable;

            switch (ValueType)
            {
                case FeatureValueType.Int:
                    var cint = CurrentState.GetInt();
                    var llimint = GetInt();

                    // Example: with a limit of 100, a current value of 85 gives 0.85 and
                    // Attention, 100 or more gives Unusable, and 84 gives Usable.
                    if (cint >= llimint) return PacketState.Unusable;
                    if ((float)cint / (float)llimint >= 0.85) return PacketState.Attention;
                    
                    return PacketState.Usable;

                case FeatureValueType.String:
                    // String and boolean packets have no threshold: any mismatch with the limit
                    // value makes them Unusable.
                    if (GetString() != CurrentState.GetString())
                        return PacketState.Unusable;
                    
                    return PacketState.Usable;

                case FeatureValueType.Decimal:
                    var cdec = CurrentState.GetDecimal();
                    var lliman = GetDecimal();

                    if (cdec >= lliman) return PacketState.Unusable;
                    // Same 85% threshold as Int, computed in decimal.
                    if (cdec / lliman >= 0.85m) return PacketState.Attention;
                    
                    return PacketState.Usable;
                
                case FeatureValueType.DateTime:
                    var cdtm = CurrentState.GetDateTime();
                    var llimdtm = GetDateTime();

                    // Attention covers the last days before the limit: 9.5 days left gives
                    // Attention, while exactly 10 days left stays Usable.
                    if (cdtm >= llimdtm) return PacketState.Unusable;
                    var dayssince = (llimdtm - cdtm).TotalDays;
                    if (dayssince > 0 && dayssince < 10) return PacketState.Attention;
                    
                    return PacketState.Usable;

                case FeatureValueType.Boolean:
                    if (GetBoolean() != CurrentState.GetBoolean())
                        return PacketState.Unusable;
                    return PacketState.Usable;

                default:
                    // Reached for any FeatureValueType value not handled above.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected internal override StringBuilder AddInfo(StringBuilder sb, string ident)
        {
            sb.Append(ident);
            var state = GetState();
            // States without a marker resource, such as Usable, get no prefix before the name.
            switch (state)
            {
                case PacketState.Attention:
                    sb.Append(Resources.Packet_AddInfo_Risk);
                    break;
                case PacketState.Invalid:
                    sb.Append(Resources.Packet_AddInfo_Invalid);
                    break;
                case PacketState.Unusable:
                    sb.Append(Resources.Packet_AddInfo_Used);
                    break;
            }
            // The second line shows the limit Value next to the consumed CurrentState.Value under
            // one extra indent.
            sb.AppendLine(Name)
                .Append(ident).Append(Resources.SoftwareLicense_ToString_Ident)
                .AppendFormat(Resources.SoftwareLicense_ToString_PacketValuer, Value, CurrentState.Value)
                .AppendLine();
            return sb;
        }
    }
}
