/*
 * Tests the AAASecurity audit log with the SecurityDb helpers. Each test resets the security data,
 * adds a user and a unique info text, writes an event, and then searches for that text. The filter
 * test changes the static sets of types and importances to save as root and puts the old values
 * back in finally; otherwise they would stay in force for the rest of the collection.
 */
using System.Linq;
using Xunit;
using static Belvinix.Tests.Security.SecurityDb;
using AuditLog = AAASecurity.Audit.Audit;
using Event = AAASecurity.Audit.Audit.Event;

namespace Belvinix.Tests.Security
{
    [Collection("AAASecurity")]
    public class AuditTests
    {
        public AuditTests()
        {
            Reset();
        }

        [Fact]
        public void EventIsWrittenAndReadBack()
        {
            var user = AddUser();
            var info = NewName("Тестовое событие ");

            AuditLog.AddEvent(new Event(Event.Type.Other, Event.Importance.High, user, info));

            // With the first two arguments null, GetEvents filters by type and importance. The
            // event must appear once under High, and must not appear when asking for Low.
            var e = Assert.Single(AuditLog.GetEvents(null, null, Event.Type.Other, Event.Importance.High), x => x.Info == info);
            Assert.Equal(user.Name, e.User.Name);
            Assert.DoesNotContain(AuditLog.GetEvents(null, null, Event.Type.Other, Event.Importance.Low), x => x.Info == info);
        }

        /// <summary>An event is saved when its type and its importance are both among those to save.</summary>
        [Theory]
        [InlineData(Event.Type.Error, Event.Importance.High, true)]
        [InlineData(Event.Type.Error, Event.Importance.Low, false)]
        [InlineData(Event.Type.Other, Event.Importance.High, false)]
        [InlineData(Event.Type.Other, Event.Importance.Low, false)]
        public void EventsAreFilteredByTypeAndImportance(Event.Type type, Event.Importance importance, bool saved)
        {
            var user = AddUser();
            var info = NewName("Тестовое событие ");
            var types = AuditLog.TypesToSave;
            var importances = AuditLog.ImportancesToSave;
            // During the write only Error events of High importance are kept.
            AsRoot(() => { AuditLog.TypesToSave = Event.Type.Error; AuditLog.ImportancesToSave = Event.Importance.High; });
            try
            {
                AuditLog.AddEvent(new Event(type, importance, user, info));
            }
            finally
            {
                AsRoot(() => { AuditLog.TypesToSave = types; AuditLog.ImportancesToSave = importances; });
            }

            // This is read after the settings are restored, so the result shows whether the event
            // was kept when it was written.
            Assert.Equal(saved, AuditLog.GetEvents(null, null, type, importance).Any(x => x.Info == info));
        }
    }
}
