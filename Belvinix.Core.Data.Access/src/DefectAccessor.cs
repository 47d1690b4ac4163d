/*
 * Stores defect records for strict tickets and keeps the ticket numbers of stored defects in line
 * with their reel when defects are written or removed. Reads attach the full DefectReason: single
 * reads fetch it by key, and list reads load all reasons and map them onto the list. WriteDefect
 * builds a Defect from the ticket and can first process the reel and shift later defect numbers
 * before inserting. Delete reverses that shift through ProcessUnDefect and also winds back the
 * reel position. Writes and reads call AcceptChanges so the objects they return report no pending
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.StrictTickets;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Access
{
	public abstract class DefectAccessor : DataAccess<Defect, DefectAccessor>
	{

		public override int Insert(DbManager db, Defect newObj)
		{
			int result = new AutoIncrQuery<Defect>().Insert(db, newObj);
			// Clears the dirty state after the insert, so the saved object is not treated as
			// changed.
			newObj.AcceptChanges();
			return result;
		}

		public override int Update(DbManager db, Defect obj)
		{
			int result = base.Update(db, obj);
			obj.AcceptChanges(); //сбрасываем изменения 
			return result;
		}

		public override Defect SelectByKey(DbManager db, int id)
		{
			Defect defect = base.SelectByKey(db, id);
			if (defect == null)
				return null;
			// Replaces Reason with the full record fetched by its Id through the cached
			// DefectReasonAccessor lookup.
			defect.Reason = DefectReasonAccessor.CreateInstance().SelectByKey(db, defect.Reason.Id);
			// Runs after the Reason replacement, so that assignment does not count as an unsaved
			// change.
			defect.AcceptChanges();
			return defect;
		}

		protected static Defect SelectInternal(DbManager db, string set, int number)
		{
			// No ordering is applied, so when one ticket has several defects, which one is
			// returned depends on the database.
			return (from _ in db.GetTable<Defect>()
					where _.TicketSet == set && _.TicketNumber == number
					select _).FirstOrDefault();
		}

		/// <summary>
		/// <para>Выбирает дефект по сету и номеру</para>
		/// <para>Если дефектов несколько - возвращает первый</para>
		/// </summary>
		public Defect Select(DbManager db, string set, int number)
		{
			Defect result = SelectInternal(db, set, number);
			// A missing defect returns null without any reason lookup.
			if (result != null)
			{
				result.Reason = DefectReasonAccessor.CreateInstance().SelectByKey(db, result.Reason.Id);
				result.AcceptChanges();
			}
			return result;
		}

		/// <summary>
		/// <para>Выбирает дефект по сету и номеру</para>
		/// <para>Если дефектов несколько - возвращает первый</para>
		/// </summary>
		public Defect Select(string set, int number)
		{
			return Exec(Select, set, number);
		}


		public override List<Defect> SelectAll(DbManager db)
		{
			List<Defect> result = base.SelectAll(db);
			// A null or empty list is returned as is, which skips loading the reasons.
			if (result == null || result.Count == 0)
				return result;
			MapRelations(db, result);
			return result;
		}

	    private static void MapRelations(DbManager db, List<Defect> d)
	    {
            // Loads every reason in one query and matches them onto the defects, instead of
            // running one lookup per defect.
            List<DefectReason> reasons = DefectReasonAccessor.CreateInstance().SelectAll(db);

            // Маппинг завистимостей
			Common.Misc.DataAccess.Base.RelationsHelper.MapResultSets(db.MappingSchema, typeof(Defect), d, typeof(DefectReason), reasons);
	    }

		protected static List<Defect> SelectAllInternal(DbManager db, DateTime from, DateTime to)
		{
			// The range is half-open: Time equal to from is included and Time equal to to is not,
			// so back-to-back ranges do not overlap.
			return db.GetTable<Defect>()
				.Where(_ => _.Time >= from && _.Time < to)
				.ToList();
		}

		public List<Defect> SelectAll(DbManager db, DateTime from, DateTime to)
		{
			List<Defect> result = SelectAllInternal(db, from, to);
			if (result == null || result.Count == 0)
				return result;
			MapRelations(db, result);
			return result;
		}

		public List<Defect> SelectAll(DateTime from, DateTime to)
		{
			return Exec(SelectAll, from, to);
		}

		public override int Delete(DbManager db, Defect obj)
		{
			int res = base.Delete(db, obj);
			// Numbering is rolled back only when a row was actually removed.
			if (res > 0)
				ProcessUnDefect(this, db, obj.Reason, obj.TicketSet, obj.TicketNumber);
			return res;
		}


		protected static int UpdateNumbersForIncrement(DbManager db, int step, string set, int number, int end)
		{
			// Adds step to every defect number in the set from number up to end inclusive; with
			// step 1, number 100 and end 110, defects 100–110 become 101–111.
			return
				(from c in db.GetTable<Defect>().Where(_ => _.TicketSet == set).Where(_ => _.TicketNumber >= number && _.TicketNumber <= end)
				 select c).Set(_ => _.TicketNumber, _ => _.TicketNumber + step)
					.Update();
		}

		protected static int UpdateNumbersForDecrement(DbManager db, int step, string set, int number, int end)
		{
			// Handles reels that count down, where the range runs from number down to end; with
			// number 100, end 90 and step -1, defects 90–100 become 89–99.
			return
				(from c in db.GetTable<Defect>().Where(_ => _.TicketSet == set).Where(_ => _.TicketNumber <= number && _.TicketNumber >= end)
				 select c).Set(_ => _.TicketNumber, _ => _.TicketNumber + step)
					.Update();
		}

		/// <summary>
		/// Записывает брак в базу
		/// </summary>
		public static Defect WriteDefect(DbManager db, DefectReason reason, StrictTicket ticket, StrictTicketReel ticketReel, bool needsProcess
			, StrictTicket newTicket, DateTime date, int userId)
		{
			CardAccessor ca = CardAccessor.CreateInstance();
			Defect d = Defect.CreateInstance();
			d.Reason = reason;
			d.CardCode = ticket.Code;
			d.TicketNumber = ticket.TicketNumber;
			d.TicketSet = ticket.TicketSet;
			// Uses an empty string, not null, when there is no replacement ticket.
			d.NewCardCode = newTicket != null ? newTicket.Code : "";
			d.Time = date;
			// A zero userId leaves UserId at its default.
			if (userId != 0)
				d.UserId = userId;
			DefectAccessor da = CreateInstance();
			StrictTicketReelAccessor strAr = StrictTicketReelAccessor.CreateInstance();
			// Reel processing and renumbering happen before the insert, so the new defect's own
			// number is not shifted by the update.
			if (needsProcess)
			{
				strAr.ProcessDefect(db, reason, ticket.TicketSet, ticket.TicketNumber);
				ProcessDefect(da, db, reason, ticket.TicketSet, ticket.TicketNumber);
				strAr.Update(db, ticketReel);
			}
			da.Insert(db, d);
			return d;
		}

		public static Defect WriteDefect(DbManager db, DefectReason reason, StrictTicket ticket, StrictTicketReel ticketReel, bool needsProcess
			, StrictTicket newTicket, DateTime date)
		{
			return WriteDefect(db, reason, ticket, ticketReel, needsProcess, newTicket, date, 0);
		}

		private static void ProcessDefect(DefectAccessor da, DbManager db, DefectReason dr, string set, int number)
		{
			StrictTicketReel reel = StrictTicketReelAccessor.CreateInstance().SelectByTicket(db, set, number);
			if (reel == null)
				throw new InvalidOperationException(string.Format("Неизвестная бобина: {0} {1}", set, number));
			if (dr.Action == Common.CounterAction.Exclude)
				return;
			// Include moves numbers along the reel's direction, and any other non-Exclude action
			// moves them against it; for example, Step 1 gives +1 for Include and -1 otherwise.
			int step = dr.Action == Common.CounterAction.Include ? reel.Step : -reel.Step;
			// The sign of reel.Step, not of step, picks the range direction, because the range
			// always runs from number toward reel.End.
			if (reel.Step > 0)
				UpdateNumbersForIncrement(db, step, set, number, reel.End);
			else
				UpdateNumbersForDecrement(db, step, set, number, reel.End);
		}


		private static void ProcessUnDefect(DefectAccessor da, DbManager db, DefectReason dr, string set, int number)
		{
			StrictTicketReelAccessor strAr = StrictTicketReelAccessor.CreateInstance();
			var reel = strAr.SelectByTicket(db, set, number);
			if (reel == null)
				throw new InvalidOperationException(string.Format("Неизвестная бобина: {0} {1}", set, number));
			// The reel-level undo runs for every action, including Exclude.
			strAr.ProcessUndefect(db, dr, set, number);
			if (dr.Action == Common.CounterAction.Exclude)
				return;
			int step = dr.Action == Common.CounterAction.Include ? reel.Step : -reel.Step;
			// Reverses the step; Include on a reel with Step 1 lowers Position by 1, and the
			// defects in range are then shifted by -1.
			reel.Position += -step;
			strAr.Update(db, reel);
			if (reel.Step > 0)
				UpdateNumbersForIncrement(db, -step, set, number, reel.End);
			else
				UpdateNumbersForDecrement(db, -step, set, number, reel.End);
		}
	}
}
