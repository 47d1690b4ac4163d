/*
 * Builds a trainer's view: name parts come from PersonalInfo, and each resource stock of the
 * trainer's SuperAccount becomes one Lesson carrying the spans whose booking targets that stock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Resources;

namespace Belvinix.Core.Data.Model.Trainers
{
	public class TrainerInfo
	{
		public TrainerInfo(SuperAccount trainer, PersonalInfo info, List<BookingSpan> spans)
		{
			SuperAccount = trainer;

			// A null info yields fixed placeholder texts for all three name parts.
			FirstName = info != null ? info.FirstName : "Имя";
			LastName = info != null ? info.LastName : "Фамилия";
			SecondName = info != null ? info.SecondName : "Отчество";

			// Example: stocks 10 and 11, and spans targeting 10, 10 and 12, give two lessons, the
			// first with two spans and the second with none. The span for 12 is dropped.
			Lessons =
				trainer.AccountStocks.Where(
					// Получим все ResourceStock для этого саккаунта
					stock => stock is ResourceStockBase)
					.Select(
						stock =>
						new Lesson(stock.Owner.Id, stock.Id, (stock as ResourceStockBase).StockCategory.Name,
								   // И для каждого - спаны, которые к нему относятся
								   spans.Where(span => span.Booking.TargetId == stock.Id).ToList()))
					.ToList();
		}

		private SuperAccount SuperAccount { get; set; }

		public Int32 SuperAccountId
		{
			get { return SuperAccount.Id; }
		}

		public String FirstName { get; private set; }

		public String LastName { get; private set; }

		public String SecondName { get; private set; }

		public List<Lesson> Lessons { get; set; }

		/// <summary>
		/// Rebuilds Lessons the same way from the stored SuperAccount, replacing the previous list
		/// with new spans.
		/// </summary>
		public void ReloadLessons(List<BookingSpan> spans)
		{
			Lessons =
				SuperAccount.AccountStocks.Where(// Получим все ResourceStock для этого саккаунта
					stock => stock is ResourceStockBase)
					.Select(
						stock =>
						new Lesson(stock.Owner.Id, stock.Id, (stock as ResourceStockBase).StockCategory.Name,
								   // И для каждого - спаны, которые к нему относятся
								   spans.Where(span => span.Booking.TargetId == stock.Id).ToList()))
					.ToList();
		}
	}
}
