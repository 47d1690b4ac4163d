// Example of the POS card interface's part (the POS and its in-process card interface are not in the tree): it creates
// the card class and calls it only through its COM interfaces, as the card interface does: the connection, the card's
// balance, a sale with a transaction code, the same sale again (posted once), its refund, the number of cards, the end.
// Amounts are in kopecks.
// Usage: FarCardsExample "<connection string>" <card code> <cash desk id> [amount]
using System;

namespace Belvinix.CashDesk.External.Example
{
	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 3)
			{
				Console.Error.WriteLine("usage: FarCardsExample <connection string> <card code> <cash desk id> [amount in kopecks]");
				return 2;
			}
			var code   = args[1];
			var desk   = int.Parse(args[2]);
			var amount = args.Length > 3 ? long.Parse(args[3]) : 10000;
			// the card class logs through System.Diagnostics.Trace
			System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());

			IAXFarCards cards = new AXFarCards();
			cards.InitDbConnection(args[0]);
			try
			{
				var client = Info((IAXFarCards3)cards, code, desk);
				if (client == 0)
					return 1;

				var transId = "example$" + code + "$" + DateTime.Now.Ticks;
				for (var i = 0; i < 2; i++)
				{
					Console.WriteLine("Продажа {0} (код {1}): {2}", amount, transId, ((IAXFarCards2)cards).Sell(code, client, false, desk, amount, transId));
					Info((IAXFarCards3)cards, code, desk);
				}
				Console.WriteLine("Возврат {0}: {1}", amount, ((IAXFarCards2)cards).Return(code, client, false, desk, amount, "return$" + transId));
				Info((IAXFarCards3)cards, code, desk);
				Console.WriteLine("Карт с кодом {0}: {1}", code, cards.GetCardCount(code, false));
				return 0;
			}
			finally
			{
				cards.Dispose();
			}
		}

		static int Info(IAXFarCards3 cards, string code, int desk)
		{
			bool active;
			int discount;
			long amount, bonus;
			string owner = "";
			var client = 0;
			var result = cards.GetCardInfo(code, false, desk, out active, out discount, out amount, out bonus, ref owner, ref client);
			Console.WriteLine("Карта {0}: результат {1}, клиент {2} «{3}», активна {4}, депозит {5}, бонусы {6}, скидка {7}",
				code, result, client, owner, active, amount, bonus, discount);
			return result == AXFarCards.OK ? client : 0;
		}
	}
}
