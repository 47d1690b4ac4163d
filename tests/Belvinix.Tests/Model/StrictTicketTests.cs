/*
 * Tests strict ticket reels: handing out numbers, counting spoiled tickets and recording a defect
 * row. A reel starts at Start, moves by Step and holds Count tickets; Position is the next number
 * and Left the number still unused. ProcessDefect uses up a number only when the reason's action
 * is Subtract, and only for a ticket of the reel's own set.
 */
using System;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.StrictTickets;
using BLToolkit.Reflection;
using Xunit;

namespace Belvinix.Tests.Model
{
    [Collection("Model")]
    public class StrictTicketTests
    {
        [Fact]
        public void Reel_HandsOutNextNumber_AndDefectIsRecorded()
        {
            using (var db = ModelDb.Open())
            {
                var reel = Stock.CreateInstance<StrictTicketReel>();
                reel.Set = "АБ";
                reel.Start = reel.Position = 1000;
                reel.Step = 1;
                reel.Count = 3;
                Belvinix.Core.Data.Access.StrictTicketReelAccessor.CreateInstance().Insert(db, reel);

                var ticket = StrictTicket.CreateInstance(Card.CreateInstance("555"));
                ticket.TicketSet = reel.Set;
                // Returns 1000, moves Position to 1001, and leaves 2 of 3.
                ticket.TicketNumber = reel.GetNext();
                Assert.Equal(1000, ticket.TicketNumber);
                Assert.Equal(2, reel.Left);

                var spoilt = Stock.CreateInstance<DefectReason>();
                spoilt.Name = "Замят";
                spoilt.Action = CounterAction.Subtract;
                Belvinix.Core.Data.Access.DefectReasonAccessor.CreateInstance().Insert(db, spoilt);
                // A Subtract reason uses up a number and returns true. Left drops to 1 and 1001 is
                // skipped, so the next ticket gets 1002.
                Assert.True(reel.ProcessDefect(spoilt, ticket));
                Assert.Equal(1, reel.Left);

                var defect = Defect.CreateInstance();
                defect.Reason = spoilt;
                // The defect keeps the card code and the ticket's set and number, so a spoiled
                // ticket can be traced after it is gone.
                defect.CardCode = ticket.Code;
                defect.TicketSet = ticket.TicketSet;
                defect.TicketNumber = ticket.TicketNumber;
                defect.Time = new DateTime(2026, 12, 14, 12, 0, 0);
                Belvinix.Core.Data.Access.DefectAccessor.CreateInstance().Insert(db, defect);

                var loaded = db.GetTable<Defect>().Single(d => d.Id == defect.Id);
                Assert.Equal(spoilt.Id, loaded.Reason.Id);
                Assert.Equal(1000, loaded.TicketNumber);
                Assert.Equal("555", loaded.CardCode);

                Assert.Equal(1002, reel.GetNext());
                // All three numbers are used, so another GetNext throws InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => reel.GetNext());
            }
        }

        [Fact]
        public void DefectThatLeavesTheCounter_NeedsNoRenumbering()
        {
            var reel = Stock.CreateInstance<StrictTicketReel>();
            reel.Set = "АБ";
            reel.Start = reel.Position = 10;
            // A reel may count down: here 10, 9, 8 and so on.
            reel.Step = -1;
            reel.Count = 5;
            var ticket = TypeAccessor<StrictTicket>.CreateInstance();
            ticket.TicketSet = "АБ";
            var reason = Stock.CreateInstance<DefectReason>();
            reason.Action = CounterAction.Leave;

            // A Leave reason returns false and changes neither Position nor Left.
            Assert.False(reel.ProcessDefect(reason, ticket));
            Assert.Equal(10, reel.Position);
            Assert.Equal(5, reel.Left);

            ticket.TicketSet = "ВГ";
            reason.Action = CounterAction.Subtract;
            // A ticket from another set is refused with InvalidOperationException, even for a
            // Subtract reason.
            Assert.Throws<InvalidOperationException>(() => reel.ProcessDefect(reason, ticket));
        }
    }
}
