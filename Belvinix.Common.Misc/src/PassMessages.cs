/*
 * Holds the configurable texts shown for pass events, one format string per message type, and
 * looks them up by type. Entries live in the Messages list, which is serialized with each entry's
 * type stored as its enum name. Get builds a name-to-format dictionary on first use and reuses it
 * until the list changes, when the handler set up in the constructor drops it. FillDefaultMessages
 * adds the built-in texts only for types not yet present, so formats already loaded are kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BLToolkit.EditableObjects;
using BLToolkit.Reflection;
using ALVITIA.Common.Caption;

namespace Belvinix.Common.Misc
{
    [XmlIncludeAbstract(typeof(MessageEntry))]
    [XmlType("abstract:NotificationConfiguration", AnonymousType = true)]
    public abstract class PassMessages : EditableObject<PassMessages>
    {
        /// <summary>
        /// Guards building and dropping the cached lookup dictionary.
        /// </summary>
        private readonly object _syncRoot = new object();

        protected PassMessages()
        {
            // Any change to the Messages collection drops the cached index, so the next Get
            // rebuilds it from the current entries.
            Messages.CollectionChanged += (s, e) => ResetIndex();
        }

        /// <summary>
        /// Maps TypeString to Format; null means not built yet or dropped after a list change.
        /// </summary>
        private Dictionary<string, string> _index;

        public abstract EditableList<MessageEntry> Messages { get; set; }

        private void ResetIndex()
        {
            lock (_syncRoot)
            {
                _index = null;
            }
        }

        /// <summary>
        /// Because Add skips types already present, calling this after loading a saved
        /// configuration fills in only the missing types, and calling it twice adds nothing. Two
        /// info-terminal entries use literal placeholder formats instead of resources.
        /// </summary>
        public void FillDefaultMessages()
        {
            Add(MessageType.NotActive, CommonResources.PassMessages_NotActive);
            Add(MessageType.NoTariff, CommonResources.PassMessages_NoTariff);
            Add(MessageType.DeniedByTariff, CommonResources.PassMessages_DeniedByTariff);
            Add(MessageType.Abonement15Min, CommonResources.PassMessages_Abonement15Min);
            Add(MessageType.AbonementToday, CommonResources.PassMessages_AbonementToday);
            Add(MessageType.Abonement, CommonResources.PassMessages_Abonement);
            Add(MessageType.AbonementLimitedToday, CommonResources.PassMessages_AbonementLimitedToday);
            
            Add(MessageType.AbonementLimited, CommonResources.PassMessages_AbonementLimited);
            Add(MessageType.TicketLastTime, CommonResources.PassMessages_TicketLastTime);
            Add(MessageType.Ticket, CommonResources.PassMessages_Ticket);
            Add(MessageType.MoneyOverdraft, CommonResources.PassMessages_MoneyOverdraft);
            Add(MessageType.MoneyDeposit, CommonResources.PassMessages_MoneyDeposit);
            Add(MessageType.MoneyPay, CommonResources.PassMessages_MoneyPay);
            Add(MessageType.BonusPay, CommonResources.PassMessages_BonusPay);
            Add(MessageType.BonusMoneyPay, CommonResources.PassMessages_BonusMoneyPay);
            
            Add(MessageType.NoFacility, CommonResources.PassMessages_NoFacility);
            Add(MessageType.DefaultDeny, CommonResources.PassMessages_DefaultDeny);
            Add(MessageType.DefaultAccess, CommonResources.PassMessages_DefaultAccess);
            Add(MessageType.NoCard, CommonResources.PassMessages_NoCard);
            Add(MessageType.NotEnoughMoney, CommonResources.PassMessages_NotEnoughMoney);
            
            Add(MessageType.InfoDepositSubMessage, CommonResources.PassMessages_InfoDepositSubMessage);
            Add(MessageType.InfoInZoneSubMessage1, CommonResources.PassMessages_InfoInZoneSubMessage1);
            Add(MessageType.InfoInZoneSubMessage2, CommonResources.PassMessages_InfoInZoneSubMessage2);
            Add(MessageType.Info, CommonResources.PassMessages_Info);
            Add(MessageType.BookingPay, CommonResources.PassMessages_Booking);
            Add(MessageType.BookingTariffDeny, CommonResources.PassMessages_BookingTariffDeny);

            Add(MessageType.BookingNotInTime1, CommonResources.PassMessages_FillDefaultMessages_BookingNotInTime1);
            Add(MessageType.BookingNotInTime2, CommonResources.PassMessages_FillDefaultMessages_BookingNotInTime2);
            Add(MessageType.NoBooking, CommonResources.PassMessages_FillDefaultMessages_NoBooking);
            Add(MessageType.NoGoodForActivity, CommonResources.PassMessages_FillDefaultMessages_NoGoodForActivity);
            Add(MessageType.WrongPlaceForActivity, CommonResources.PassMessages_FillDefaultMessages_WrongPlaceForActivity);
            Add(MessageType.NoActivity, CommonResources.PassMessages_FillDefaultMessages_NoActivity);
            Add(MessageType.BookingWrongActivity, CommonResources.PassMessages_FillDefaultMessages_BookingWrongActivity);
            Add(MessageType.BookingWrongGood, CommonResources.PassMessages_FillDefaultMessages_BookingWrongGood);
            Add(MessageType.WrongBookingStatus, CommonResources.PassMessages_FillDefaultMessages_WrongBookingStatus);

            Add(MessageType.AlreadyInZone, CommonResources.PassMessages_AlreadyInZone);
            Add(MessageType.NotInZone, CommonResources.PassMessages_NotInZone);
            Add(MessageType.BookingPayFromToday, CommonResources.PassMessages_BookingPayFromToday);
            Add(MessageType.BookingPayFrom, CommonResources.PassMessages_BookingPayFrom);
            Add(MessageType.BookingPayPeriodToday, CommonResources.PassMessages_BookingPayPeriodToday);
            Add(MessageType.BookingPayPeriod, CommonResources.PassMessages_BookingPayPeriod);
            Add(MessageType.VisitDuration, CommonResources.PassMessages_VisitDuration);
            Add(MessageType.PaidZoneWithoutPredicate, CommonResources.PassMessages_PaidZoneWithoutPredicate);
            Add(MessageType.ZoneEnterLeftMore, CommonResources.PassMessages_ZoneEnterLeftMore);
            Add(MessageType.ZoneEnterLeft, CommonResources.PassMessages_ZoneEnterLeft);
            Add(MessageType.ZoneExitLeftMore, CommonResources.PassMessages_ZoneExitLeftMore);
            Add(MessageType.ZoneExitLeft, CommonResources.PassMessages_ZoneExitLeft);           

            Add(MessageType.AttendantPass, CommonResources.PassMessages_AttendantPass);
            Add(MessageType.ZoneDeposit, CommonResources.PassMessages_ZoneDeposit);
            Add(MessageType.CantCloseAccountTooMuchMoney, CommonResources.PassMessages_CantCloseAccountTooMuchMoney);
            Add(MessageType.SoftwareLicenseError, CommonResources.PassMessages_SoftwareLicenseError);
            Add(MessageType.SoftwareLicenseNotEnoughPasses, CommonResources.PassMessages_SoftwareLicenseNotEnoughPasses);
            
            //Info Terminal messages
            Add(MessageType.InfoTerminalBalance, CommonResources.GatInfoManager_BalanceFormat);
            Add(MessageType.InfoTerminalLockerNumber, CommonResources.GatInfoManager_LockerFormat);
            Add(MessageType.InfoTerminalBookingName, "{0}");
            Add(MessageType.InfoTerminalBookingTimes, "  {0}-{1}");
            Add(MessageType.InfoTerminalUpPay, CommonResources.GatInfoManager_UpPayFormat);
            Add(MessageType.InfoTerminalZoneInfo, CommonResources.GatInfoManager_ZoneViewFormat);
            Add(MessageType.BeginClientTimeStop, CommonResources.BeginClientTimeStopFormat);
            Add(MessageType.EndClientTimeStop, CommonResources.EndClientTimeStopFormat);
            Add(MessageType.NoTimeStopBegin, CommonResources.NoTimeStopBegin);
            
            // AcceptChanges from EditableObject records the filled state as the unchanged
            // baseline, so the added defaults do not show up as pending edits.
            this.AcceptChanges();
        }

        /// <summary>
        /// Duplicates are found by parsed Type, so an existing entry keeps its format and the new
        /// text p is dropped. Entries whose TypeString fails to parse all count as Undefined, so
        /// once one exists, adding Undefined is skipped.
        /// </summary>
        public void Add(MessageType messageType, string p)
        {
            if (Messages.FirstOrDefault(e => e.Type == messageType) != null)
                return;
            var entry = EditableObject<MessageEntry>.CreateInstance();
            entry.Type = messageType;
            entry.Format = p;
            Messages.Add(entry);
        }

        /// <summary>
        /// Returns the format for a type, or an empty string when no entry has it. When several
        /// entries share a TypeString, the last one in the list wins, since later entries overwrite
        /// earlier keys while the index is built.
        /// </summary>
        public string Get(MessageType type)
        {
            string result;
            lock (_syncRoot)
            {
                if (_index == null)
                {
                    _index = new Dictionary<string, string>();

                    foreach (var entry in Messages)
                        _index[entry.TypeString] = entry.Format;
                }
            }

            // Keys are the raw stored TypeString values, so an entry whose name differs from
            // type.ToString() only in letter case is not found here, even though the Type property
            // parses it case-insensitively.
            if (!_index.TryGetValue(type.ToString(), out result))
                result = string.Empty;
            return result;
        }
    }

    /// <summary>
    /// One configurable message: a format string and its message type, serialized as an element
    /// named Type that holds the enum name.
    /// </summary>
    [XmlType("abstract:MessageEntry", AnonymousType = true)]
    public abstract class MessageEntry : EditableObject<MessageEntry>
    {
        public abstract string Format { get; set; }

        [XmlIgnore]
        public MessageType Type
        {
            get
            {
                MessageType result;
                // Parsing ignores case; a null, empty or unknown name yields Undefined rather than
                // an exception, so entries with unrecognized types still load.
                if (MessageType.TryParse(TypeString, true, out result))
                    return result;
                return MessageType.Undefined;
            }
            // Stores the enum name, for example MessageType.NoCard becomes the string NoCard.
            set { TypeString = value.ToString(); }
        }

        /// <summary>
        /// This string is what the XML holds, so an unrecognized name survives loading and saving
        /// unchanged.
        /// </summary>
        [XmlElement("Type")]
        public string TypeString { get; set; }

        [XmlIgnore]
        public string Name
        {
            // The localized enum text is used for known types, and the raw stored name when
            // parsing failed, so such entries still show something readable.
            get
            {
                if (Type == MessageType.Undefined)
                    return TypeString;
                return LocalizedEnumConverter.EnumToString(Type);
            }
        }
    }
}
