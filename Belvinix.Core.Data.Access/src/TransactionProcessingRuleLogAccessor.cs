/*
 * Data access for transaction processing rule log entries, using the generic DataAccess behaviour
 * unchanged.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Access
{
	public abstract class TransactionProcessingRuleLogAccessor : DataAccess<TransactionProcessingRuleLog, TransactionProcessingRuleLogAccessor>
	{
	}
}
