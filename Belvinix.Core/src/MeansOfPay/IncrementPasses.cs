/*
 * Hands a time to the limited account stock's own pass increment, so the stock always receives a
 * concrete time rather than the default value.
 */
using System;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.MeansOfPay
{
	public class IncrementPasses
	{
		public static void DoIncrementPasses(CategoriedPassLimitedAccountStockBase limitedAccountStock, DateTime when)
		{
			// An unset time (the default value) means "now".
			if (when == default(DateTime))
				when = DateTimeExtensions.Now;

			limitedAccountStock.IncrementPasses(when);
		}
	}
}
