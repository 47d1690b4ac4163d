using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access
{
	public abstract partial class SuperAccountAccessor
	{
		/// <summary>
		/// Выборка информации о персонале учреждения и учредителях: суперсчёт и его персональная информация.
		/// </summary>
		public Tuple<SuperAccount, PersonalInfo>[] SelectStuff(DbManager db)
		{
			var sas = SimpleSelectStuff(db).ToList();
			var ids = sas.Select(sa => sa.Id).ToList();
			var pis = db.GetTable<PersonalInfo>().Where(pi => ids.Contains(pi.SuperAccountId)).ToList();
			FillPersonalInfos(sas, pis);

			return sas.Select(sa => Tuple.Create(sa, sa.PersonalInfo)).ToArray();
		}

		/// <summary>
		/// Непогашенные кредиты клиентов: основные суперсчета с отрицательным остатком денег (долг),
		/// не меньше moreThen, с последней операцией в периоде [from, to).
		/// </summary>
		public List<Tuple<SuperAccount, decimal>> SelectByPays(DbManager db, decimal? moreThen, DateTime? from, DateTime? to)
		{
			var rows = (from sa in db.GetTable<SuperAccount>()
						join m in db.GetTable<AccountStock>() on sa.Id equals m.Owner.Id
						where m.StockType == StockName.InCash && sa.Type == SuperAccountType.Main && m.Amount < 0
							  && (moreThen == null || -m.Amount >= moreThen)
							  && (@from == null || sa.LastTransactionTime >= @from)
							  && (to == null || sa.LastTransactionTime < to)
						select new { sa, m.Amount }).ToList();

			return rows.Select(r => Tuple.Create(r.sa, -r.Amount)).ToList();
		}
	}
}
