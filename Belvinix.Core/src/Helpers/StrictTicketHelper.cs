/*
 * Assigns reel numbers to sold tickets. MakeBso first checks that the reel has enough blanks.
 * Then, in one database transaction, it marks each card's StrictTicket row with the reel's set and
 * current position, advancing the reel per ticket, and saves the reel before committing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Properties;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Card = Belvinix.Core.Data.Model.Base.Card;

namespace Belvinix.Core.Helpers
{
    public static class StrictTicketHelper
    {
        public class TicketDto
        {
            public DateTime SellDate { get; internal set; }
            public DateTime? PassDate { get; internal set; }
            public SuperAccount Client { get; internal set; }
            /// <summary>
            /// Card and Ticket are recomputed from the client's stocks on every read; Ticket is the
            /// first abonement or count-ticket stock, or null when the client has none.
            /// </summary>
            public Card Card { get { return Client.FindFirst<Card>(); } }
            public AccountStock Ticket
            {
                get { return Client.FindAll<AccountStock>().Where(a => a.StockType == StockName.AbonementStock || a.StockType == StockName.CountTicketStock).FirstOrDefault(); }
            }
            public int CardId { get; internal set; }
            public decimal Price { get; internal set; }


        }

        //создает БСО на заданное число (<= count) бланков
        public static void MakeBso(List<TicketDto> tickets, StrictTicketReel reel, int count = 0)
        {
            // A count of 0 means all tickets: five tickets with count 0 need five blanks, and a
            // reel with 3 left throws before any row is touched.
            var realCount = count == 0 ? tickets.Count : count;
            if (realCount > reel.Left)
            {
                throw new InvalidOperationException(string.Format(Resources.StrictTicketHelper_MakeBso_NotEnoughReel, realCount, reel.Left));
            }
            var setNumber = reel.Set;
            using (var db = new DbManager())
            {
                db.BeginTransaction();
                // Bounded by both values, so a count above the list size processes only the listed
                // tickets, though the reel check used the larger count.
                for (int i = 0; i < realCount && i < tickets.Count; i++)
                {
                    var cardId = tickets[i].CardId;
                    var position = reel.Position;
                    db.GetTable<StrictTicket>()
                        .Where(_ => _.Id == cardId)
                        .Set(_ => _.StockType, StockName.StrictTicketStock)
                        .Set(_ => _.TicketSet, setNumber)
                        .Set(_ => _.TicketNumber, position)
                        .Update();
                    reel.GetNext();
                }

                // The advanced reel is stored in the same transaction as the ticket updates, so
                // its position is committed together with them.
                StrictTicketReelAccessor.CreateInstance().Update(db, reel);
                db.CommitTransaction();
            }
        }
    }
}
