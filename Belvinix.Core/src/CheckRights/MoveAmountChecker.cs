/*
 * Guards both ends of a stock move: the source may not fall below a minimum and the destination
 * may not exceed a maximum. A null stock throws InvalidOperationException before any amount is
 * read. A breached limit throws ValidationException naming the stock, its owner, the limit and
 * both amounts.
 */
namespace Belvinix.Core.CheckRights
{
    using System;

    using Belvinix.Core.Data.Model.Base;

    using BLToolkit.Aspects;

    internal class MoveAmountChecker
    {
        public static void CheckFrom([NotNull]AccountStock source, decimal minAmount, decimal amount)
        {
            if (source == null)
            {
                throw new InvalidOperationException("Source account stock is null");
            }

            // Example: Amount 100 minus amount 30 is 70, below a minAmount of 80, so it throws; a
            // minAmount of 70 passes.
            if (source.Amount - amount < minAmount)
            {
                string msg = $"Недостаточно {source.GetType().Name} у стока-источника {source.Name}({source.Id}) "
                    + $"(владелец - {source.Owner.Name}({source.Owner.Id}), минимум {minAmount}, "
                    + $"было {source.Amount} снимали {amount})";
                throw new ValidationException(msg);
            }
        }

        public static void CheckTo(AccountStock to, decimal maxTo, decimal amount)
        {
            if (to == null)
            {
                throw new InvalidOperationException("Destination account stock is null");
            }

            // Example: Amount 50 plus amount 30 is 80; a maxTo of 70 throws, while 80 passes.
            if (to.Amount + amount > maxTo)
            {
                string msg = $"Переполнение {to.GetType().Name} у стока-приёмника {to.Name}({to.Id}) "
                    + $"(владелец - {to.Owner.Name}({to.Owner.Id}), максимум {maxTo}, "
                    + $"было {to.Amount} добавляли {amount})";
                throw new ValidationException(msg);
            }
        }
    }
}
