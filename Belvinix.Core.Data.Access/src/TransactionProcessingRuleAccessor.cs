/*
 * Data access for transaction processing rules, with a cached query for the rules active now.
 * Insert, Update and Delete each clear the cache, so the next SelectActive sees the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Access
{
	public abstract class TransactionProcessingRuleAccessor : DataAccess<TransactionProcessingRule, TransactionProcessingRuleAccessor>
	{
		[Cache(MaxMinutes = 10)]
		public List<TransactionProcessingRule> SelectActive(DbManager db)
		{
			var date = DateTime.Now;
			return db.GetTable<TransactionProcessingRule>().Where(_ => _.IsActive && date >= _.From && date <= _.To).ToList();
		}

		public List<TransactionProcessingRule> SelectActive()
		{
			return this.Exec(SelectActive);
		}

		[ClearCache]
		public override int Insert(DbManager db, TransactionProcessingRule newObj)
		{
			// Stores the database identity in the rule's key and returns 1 as the row count.
			newObj.TransactionProcessingRuleId = Convert.ToInt32(db.InsertWithIdentity(newObj));
			return 1;
		}

		[ClearCache]
		public override int Update(DbManager db, TransactionProcessingRule obj)
		{
			return base.Update(db, obj);
		}

		[ClearCache]
		public override int Delete(DbManager db, TransactionProcessingRule obj)
		{
			return base.Delete(db, obj);
		}
	}
}
