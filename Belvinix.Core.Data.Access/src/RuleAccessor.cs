/*
 * Identity-keyed stock accessor for SkiRuleDataObject with only inherited behavior.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Access
{
	public class RuleAccessor : IdentityStockDataAccess<SkiRuleDataObject, RuleAccessor>
	{
	}
}
