/*
 * Keeps the audit journal: it stores events in the database, reads them back filtered by date,
 * type and importance, clears them, and holds the in-memory settings that choose which types and
 * importances are stored. Every write goes through AddEvent, which drops any event whose type or
 * importance is not selected. Clearing the journal and changing either setting first call a
 * matching abstract method on a BLToolkit-generated implementation, whose Demand attribute runs
 * the permission check. Only then does the static code act, and it records the action as a new
 * event unless the current user is root. Overloads without a DbManager open and dispose their own
 * connection and delegate to the overload that takes one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

using ALVITIA.Common.Caption;

using AAASecurity.Authorization;
using AAASecurity.Authorization.Aspects;

namespace AAASecurity.Audit
{
    public static class Audit
    {
        #region Private static fields

        /// <summary>
        /// The default selects every type except Operation, so Operation events are dropped until
        /// the setting changes. The field is static and shared by all callers in the process.
        /// </summary>
        private static Event.Type _typesToSave = Event.Type.User | Event.Type.Error | Event.Type.SecSystem
                                                        | Event.Type.JournalClean | Event.Type.Other;
        // settings of types of the saved events

        private static Event.Importance _importancesToSave = Event.Importance.Low | Event.Importance.Normal |
                                                              Event.Importance.High;
        // settings of effectiveness of the saved events

        #endregion

        #region Service classes

        [MapField("UserId", "User.Id")]
        public class Event
        {
            #region Nested objects

            /// <summary>
            /// Event type
            /// </summary>
            [Flags]
            public enum Type
            {
                /// <summary>
                /// Events relating to actions of users
                /// </summary>
                [Caption("Пользователь")]
                User = 0x1,

                /// <summary>
                /// Events relating to errors in operation of the system
                /// </summary>
                [Caption("Ошибка")]
                Error = 0x2,

                /// <summary>
                /// Events relating to the hacking in an attempt
                /// </summary>
                [Caption("Система безопасности")]
                SecSystem = 0x4,

                /// <summary>
                /// Events relating to cleaning of the logbook
                /// </summary>
                [Caption("Очистка журнала")]
                JournalClean = 0x8,

                /// <summary>
                /// Other events
                /// </summary>
                [Caption("Другое")]
                Other = 0x10,

                /// <summary>
                /// Events relating to cash operations
                /// </summary>
                [Caption("Операция")]
                Operation = 0x20
            }

            /// <summary>
            /// Importance of an event
            /// </summary>
            [Flags]
            public enum Importance
            {
                /// <summary>
                /// insignificant events
                /// </summary>
                [Caption("Низкая")]
                Low = 0x1,

                /// <summary>
                /// Events of the usual level of importance 
                /// </summary>
                [Caption("Нормальная")]
                Normal = 0x2,

                /// <summary>
                /// Very important events
                /// </summary>
                [Caption("Высокая")]
                High = 0x4
            }

            #endregion

            #region Constructosrs

            /// <summary>
            /// Used when the mapper builds events from database rows. The user then starts as the
            /// empty placeholder until mapping fills in its Id.
            /// </summary>
            public Event()
            {
            }

            /// <summary>
            /// Shortest form: a User-type, Normal-importance event for the current user, stamped
            /// with the current local time.
            /// </summary>
            public Event(string info) :
                this(Type.User, Importance.Normal, AuthorizationManager.Instance.User, info)
            {
            }

            public Event(Type type, Importance importance, string info) :
                this(type, importance, AuthorizationManager.Instance.User, info)
            {
            }

            public Event(Type type, Importance importance, User user, string info)
                : this(type, importance, user, info, DateTime.Now)
            {
            }

            public Event(Type type, Importance importance, User user, string info, DateTime date)
            {
                EvtType = type;
                ImportanceLevel = importance;
                // A null user falls back to the user currently held by the authorization manager.
                _user = user ?? AuthorizationManager.Instance.User;
                Info = info;
                DateTime = date;
            }

            #endregion

            #region Public properties

            /// <summary>
            /// Marked as the identity column, so the database supplies the value, and none of the
            /// constructors set it.
            /// </summary>
            [Identity]
            public int Id
            {
                get;
                set;
            }

            public DateTime DateTime
            {
                get;
                set;
            }

            /// <summary>
            /// Stored in the Type column as its flag value.
            /// </summary>
            [TypeConverter(typeof(LocalizedEnumConverter)), MapField("Type")]
            public Type EvtType
            {
                get;
                set;
            }

            /// <summary>
            /// Display text for the type, not mapped to any column. It is produced by the same
            /// converter helper that formats the setting-change messages.
            /// </summary>
            [MapIgnore]
            public string EvtTypeDesc
            {
                get { return LocalizedEnumConverter.EnumToString(EvtType); }
            }

            [TypeConverter(typeof(LocalizedEnumConverter)), MapField("Importance")]
            public Importance ImportanceLevel
            {
                get;
                set;
            }

            [MapIgnore]
            public string ImportanceLevelDesc
            {
                get { return LocalizedEnumConverter.EnumToString(ImportanceLevel); }
            }

            public User User
            {
                get { return _user; }
                set { _user = value; }
            }

            public string Info
            {
                get;
                set;
            }

            #endregion

            #region Private fields

            /// <summary>
            /// Starts non-null so the mapper can write the UserId column into User.Id. GetEvents
            /// later swaps this placeholder for the full user record.
            /// </summary>
            private User _user = new User();

            #endregion
        }
        /// <summary>
        /// Abstract because BLToolkit generates the concrete subclass at run time. Each method
        /// exists only to carry a Demand check. The mapping attribute ties it to the security
        /// object declared on the matching static member of Audit (set_ names the property setter),
        /// so the permission checked is that member's.
        /// </summary>
        public abstract class AuditImpl
        {
            protected AuditImpl()
            {

            }

            [Demand, SecurityObjectMapping(typeof(Audit), "ClearJournal")]
            public abstract SecuritySubject ClearJournal();

            [Demand, SecurityObjectMapping(typeof(Audit), "set_TypesToSave")]
            public abstract SecuritySubject TypesToSave();

            [Demand, SecurityObjectMapping(typeof(Audit), "set_ImportancesToSave")]
            public abstract SecuritySubject ImportancesToSave();
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Clear journal
        /// </summary>
        public static void ClearJournal()
        {
            using (var db = new DbManager())
            {
                ClearJournal(db);
            }
        }
        
        /// <summary>
        /// Clear journal
        /// </summary>
        /// <param name="db">Connection to Data Base</param>
        [SecurityObject("Очистка журнала аудита", "Безопасность")]
        [EmbeddedPermission("Аудитор", AuthorizationManager.Permission.Grant)]
        public static void ClearJournal(DbManager db)
        {
            // The permission check comes first, so an unauthorized caller fails before any row is
            // deleted.
            Impl.ClearJournal();
            // Deletes every event except earlier journal-clean records, so the history of
            // clearings survives each clear.
            db.Event()
                .Where(_ => _.EvtType != Event.Type.JournalClean)
                .Delete();
            
            // Root actions are not journaled. For other users the high-importance journal-clean
            // record still passes through the AddEvent filter and is dropped if that type or
            // importance is deselected.
            if(!AuthorizationManager.IsRoot)
                AddEvent(
                    new Event(Event.Type.JournalClean, Event.Importance.High,
                        Properties.Resources.AuditClearJournal));
        }

        /// <summary>
        /// Add event to journal
        /// </summary>
        /// <param name="evt">event</param>
        public static void AddEvent(Event evt)
        {
            using(var db = new DbManager())
                AddEvent(evt, db);
        }

        /// <summary>
        /// Add event to journal
        /// </summary>
        /// <param name="evt">Event</param>
        /// <param name="db">Connection to Data Base</param>
        public static void AddEvent(Event evt, DbManager db)
        {
            // Both masks must share a bit with the event. For example, with types set to
            // User|Error, an Operation event (0x20) gives 0 and is skipped without any error.
            if ((_typesToSave & evt.EvtType) != 0 &&
                (_importancesToSave & evt.ImportanceLevel) != 0)
            {
                // The class mapping writes User.Id into the UserId column, and the display-only
                // properties are ignored.
                new SqlQuery<Event>().Insert(db, evt);
            }
        }

        /// <summary>
        /// Events getting
        /// </summary>
        /// <param name="min">lower bound</param>
        /// <param name="max">upper bound</param>
        /// <param name="evtType">Type of events, which must be reached. To combine several events use |</param>
        /// <param name="evtImp">The level of importance of events, which must be reached. To combine several events use |</param>
        /// <returns>Requested collection of events</returns>
        public static List<Event> GetEvents(DateTime? min, DateTime? max, Event.Type evtType, Event.Importance evtImp)
        {
            using (var db = new DbManager())
                return GetEvents(min, max, evtType, evtImp, db);
        }

        /// <summary>
        /// Events getting
        /// </summary>
        /// <param name="min">lower bound</param>
        /// <param name="max">upper bound</param>
        /// <param name="evtType">Type of events, which must be reached. To combine several events use |</param>
        /// <param name="evtImp">The level of importance of events, which must be reached. To combine several events use |</param>
        /// <param name="db">Connection to Data Base</param>
        /// <returns>Requested collection of events</returns>
        public static List<Event> GetEvents(DateTime? min, DateTime? max, Event.Type evtType, Event.Importance evtImp,
            DbManager db)
        {
            // A missing bound is replaced by a fixed far-past or far-future value, so null means
            // unbounded on that side.
            if (min == null)
                min = new DateTime(1753, 1, 1);
            if (max == null)
                max = new DateTime(2200, 1, 1);

            // The type and importance arguments are masks, and an event matches if it shares any
            // bit with each. Passing User|Error returns both kinds, and passing 0 for either
            // returns nothing. Both date bounds are inclusive.
            var lstEvent = db.Event().Where(
                e => e.DateTime >= min && e.DateTime <= max &&
                     (e.EvtType & evtType) != 0 && (e.ImportanceLevel & evtImp) != 0).ToList();
            // to load users to list and mapping by table
            var users = SecSubjectManager.GetUsers();
            
            // Rows carry only the user Id. Each is replaced by the matching user from the full
            // list, and the Id-only placeholder is kept when no user matches.
            lstEvent.ForEach(@_=>@_.User = users.Where(u => u.Id == @_.User.Id).FirstOrDefault() ?? @_.User);
            return lstEvent;
        }

        #endregion

        #region Public static properties

        /// <summary>
        /// Reading the mask needs no permission; only the setter carries the security object and
        /// permission attributes.
        /// </summary>
        public static Event.Type TypesToSave
        {
            get { return _typesToSave; }
            [SecurityObject("Настройка типов сохраняемых событий", "Безопасность")]
            [EmbeddedPermission("Аудитор", AuthorizationManager.Permission.Grant)]
            set
            {
                // The permission check runs first, so a refused change neither logs an event nor
                // alters the mask.
                Impl.TypesToSave();
                if (!AuthorizationManager.IsRoot)
                    AddEvent(
                        new Event(Event.Type.SecSystem, Event.Importance.Normal,
                            String.Format(Properties.Resources.AuditSettingEventTypeFormat, 
                            LocalizedEnumConverter.EnumToString(value))));
                // The change is logged before the new mask is assigned, so the old type setting
                // decides whether this SecSystem record is kept.
                _typesToSave = value;
            }
        }

        public static Event.Importance ImportancesToSave
        {
            get { return _importancesToSave; }
            [SecurityObject("Настройка важности сохраняемых событий", "Безопасность")]
            [EmbeddedPermission("Аудитор", AuthorizationManager.Permission.Grant)]
            set
            {
                Impl.ImportancesToSave();
                if (!AuthorizationManager.IsRoot)
                    AddEvent(
                        new Event(Event.Type.SecSystem, Event.Importance.Normal,
                            String.Format(Properties.Resources.AuditSettingImportanceFormat, 
                            LocalizedEnumConverter.EnumToString(value))));
                // As with types, the log entry is filtered by the previous importance mask because
                // the assignment comes last.
                _importancesToSave = value;
            }
        }
        #endregion

        private static AuditImpl _impl;
        private static AuditImpl Impl
        {
            // Created on first use through BLToolkit's TypeAccessor, which supplies the generated
            // implementation of the abstract methods.
            get { return _impl ?? (_impl = TypeAccessor.CreateInstanceEx<AuditImpl>()); }
        }

    }
}
