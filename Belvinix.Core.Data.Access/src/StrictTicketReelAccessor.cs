/*
 * Reads ticket reels and links each one to its owner user. It finds the reel whose numbered range
 * holds a given ticket. It also shifts stored ticket numbers when a ticket is marked or unmarked
 * as defective. Most reads go through the base StockDataAccess queries, and MapWithUsers then
 * links the reels to the user list loaded from SecSubjectManager. SelectByTicketInternal is shared
 * by the ticket lookups and by ProcessDefect and ProcessUndefect, which pick the increment or
 * decrement update by the sign of the reel's Step. Overloads without a DbManager run through Exec.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Common;
using BLToolkit.DataAccess;
using BLToolkit.Common;
using BLToolkit.Aspects;
using BLToolkit.EditableObjects;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.Mapping;
using AAASecurity;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Data.Access.Base;

namespace Belvinix.Core.Data.Access
{
	public abstract class StrictTicketReelAccessor : StockDataAccess<StrictTicketReel, StrictTicketReelAccessor>
    {
		public override int Insert(DbManager db, StrictTicketReel newObj)
		{
			int res = new AutoIncrQuery<StrictTicketReel>().Insert(db, newObj);
			// AcceptChanges marks the new reel as unmodified, so the insert itself is not seen as
			// a pending edit.
			newObj.AcceptChanges();
			return res;
		}

		public override List<StrictTicketReel> SelectAll(DbManager db)
		{
			List<StrictTicketReel> res = base.SelectAll(db);
			// A null or empty result is returned as-is, without loading any users.
			if (res == null || res.Count == 0) return res;
			return MapWithUsers(db, res);
		}

		public override StrictTicketReel SelectByKey(DbManager db, int id)
		{
			StrictTicketReel res = base.SelectByKey(db, id);
			if (res == null) return res;
			return MapWithUsers(db, new List<StrictTicketReel> { res })[0];
		}
		
		private static List<StrictTicketReel> MapWithUsers(DbManager db, List<StrictTicketReel> reels)
		{
			// The full user list is loaded on every call, and MapResultSets links reels to users
			// through the relations defined in the mapping schema.
			List<User> users = SecSubjectManager.GetUsers(db);
			RelationsHelper.MapResultSets(db.MappingSchema, new object[]	{
				typeof(StrictTicketReel), reels,
				typeof(User), users
			});

			return reels;
		}

		private static StrictTicketReel MapWithUsers(DbManager db, StrictTicketReel reel)
		{ return MapWithUsers(db, new List<StrictTicketReel> { reel })[0]; }


		
		public List<StrictTicketReel> SelectByOwner(DbManager db, User owner)
		{
			// owner.Id is used as the foreign key value, so a null owner throws here.
			var reels = new SqlQueryEx().SelectByForeignKey<StrictTicketReel>(db, typeof(User), owner.Id);
			// The owner is assigned directly instead of through MapWithUsers, and AcceptChanges
			// keeps that assignment from counting as a change.
			reels.ForEach(r => { r.Owner = owner; r.AcceptChanges(); });
			return reels;
		}

		public List<StrictTicketReel> SelectByOwner(User owner)
		{
			return this.Exec(SelectByOwner, owner);
		}
		
		public StrictTicketReel Select(DbManager db, int reelId)
		{
			// Unlike SelectByKey, this returns the reel without user mapping and returns null when
			// no reel has the Id.
			return db.GetTable<StrictTicketReel>().Where(_ => _.Id == reelId).FirstOrDefault();
		}

		protected static StrictTicketReel SelectByTicketInternal(DbManager db, string set, int number)
		{
			// The last number of a reel is Start + Step*(Count-1), and both directions are
			// checked. For example, Start 100, Step 2, Count 5 gives 100..108 and matches 104.
			// With Step -2 the range is 92..100, matched by the second clause. Alignment to Step
			// is not checked, and the first match wins if ranges overlap.
			return db.GetTable<StrictTicketReel>().Where(r => r.Set == set &&
				(number >= r.Start && number <= r.Start + (r.Step * (r.Count - 1)) || number <= r.Start && number >= (r.Start + (r.Step * (r.Count - 1))))).FirstOrDefault();
		}

		public StrictTicketReel SelectByTicket(DbManager db, string set, int number)
		{
			StrictTicketReel res = SelectByTicketInternal(db, set, number);
			if (res == null) return res;
			return MapWithUsers(db, res);
		}

		public StrictTicketReel SelectByTicket(string set, int number)
		{
			return this.Exec(SelectByTicket, set, number);
		}

		public StrictTicketReel SelectByTicket(DbManager db, StrictTicket ticket)
		{
			return SelectByTicket(db, ticket.TicketSet, ticket.TicketNumber);
		}

		public StrictTicketReel SelectByTicket(StrictTicket ticket)
		{
			return this.Exec(SelectByTicket, ticket.TicketSet, ticket.TicketNumber);
		}

		protected static void UpdateNumbersForIncrement(DbManager db, int step, string set, int number, int end)
		{
			// Every ticket in the set numbered from number to end (inclusive) is shifted by step
			// in one UPDATE.
			db.GetTable<StrictTicket>()
				.Where(t => t.TicketSet == set && t.TicketNumber >= number && t.TicketNumber <= end)
				.Set(_ => _.TicketNumber, _ => _.TicketNumber + step)
				.Update();
		}

		protected static void UpdateNumbersForDecrement(DbManager db, int step, string set, int number, int end)
		{
			// This mirrors the increment case for descending reels, where end is below number.
			db.GetTable<StrictTicket>()
				.Where(t => t.TicketSet == set && t.TicketNumber <= number && t.TicketNumber >= end)
				.Set(_ => _.TicketNumber, _ => _.TicketNumber + step)
				.Update();
		}

		public void ProcessDefect(DbManager db, DefectReason dr, string set, int number)
		{
			StrictTicketReel reel = SelectByTicketInternal(db, set, number);
			if (reel == null) throw new InvalidOperationException("Неизвестная бобина: " + set + " " + number);

			// With Leave nothing is renumbered, but an unknown reel has already thrown.
			if (dr.Action == CounterAction.Leave) return;

			// For example, with Step 1 and Subtract, step is +1, so tickets from number to
			// reel.End each move up by one; any other action gives -1.
			int step = dr.Action == CounterAction.Subtract ? reel.Step : -reel.Step;

			// A positive Step means the range runs upward from number to End, otherwise downward
			// from number to End.
			if (reel.Step > 0)
			{
				UpdateNumbersForIncrement(db, step, set, number, reel.End);
			}
			else
			{
				UpdateNumbersForDecrement(db, step, set, number, reel.End);
			}
		}

		public void ProcessUndefect(DbManager db, DefectReason dr, string set, int number)
		{
			StrictTicketReel reel = SelectByTicketInternal(db, set, number);
			if (reel == null) throw new InvalidOperationException("Неизвестная бобина: " + set + " " + number);

			if (dr.Action == CounterAction.Leave) return;

			int step = dr.Action == CounterAction.Subtract ? reel.Step : -reel.Step;

			if (reel.Step > 0)
			{
				// The opposite shift is applied over the same number range that ProcessDefect
				// uses.
				UpdateNumbersForIncrement(db, -step, set, number, reel.End);
			}
			else
			{
				UpdateNumbersForDecrement(db, -step, set, number, reel.End);
			}
		}
	}
}
