using System;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Data.Access.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Properties;
using Belvinix.Core.Transaction;

namespace Belvinix.Core.Controllers
{
    /// <summary>
    /// Контроллер инвентаря
    /// </summary>
    public static class InventoryController
    {
        #region Код для сканера

        /// <summary>
        /// Попытаться "распарсить" полученный код операции группового инвентаря
        /// </summary>
        /// <param name="scanCode">Код, полученный с помощью сканера</param>
        /// <param name="code">Результат разбора - код Procat</param>
        /// <param name="action">Результат разбора - действие</param>
        /// <returns>true если кододо был разобран корректно, false если произошла ошибка</returns>
        public static bool TryUnpackScanCode([NotNull] string scanCode, out string code, out ProcatActions action)
        {
            // A malformed code comes back as false instead of an exception. Only FormatException
            // is caught, so other exceptions still propagate.
            try
            {
                UnpackScanCode(scanCode, out code, out action);
                return true;
            }
            catch (FormatException)
            {
                code = null;
                // On failure the action is set to -1, which is outside the defined actions, so it
                // cannot be mistaken for a real one.
                action = (ProcatActions)(-1);
                return false;
            }
        }

        /// <summary>
        /// Упаковывает код для распечатки в формате для сканера
        /// </summary>
        /// <param name="dbCode">Код из БД</param>
        /// <param name="action">Действие</param>
        /// <returns>Строковой код для сканера</returns>
        public static string PackScanCode([NotNull] string dbCode, ProcatActions action)
        {
            if (string.IsNullOrEmpty(dbCode))
                throw new ArgumentNullException("dbCode");
            var pa = (int) action;
            // The action must be a single digit, because unpacking reads exactly one leading
            // character as the action.
            if (pa>9 || pa<0)
                throw new ArgumentOutOfRangeException("action");

            // The layout is action digit, then database code, then one checksum digit. For
            // example, action 3 with code "AB" packs to "3AB", and the char sum 51+65+66=182 gives
            // checksum 2, so the result is "3AB2".
            string packed = pa + dbCode;
            var checkSumm = ClaculateChecksumm(packed);
            return packed + checkSumm;
        }

        /// <summary>
        /// Разбирает код со сканера, получая из него объекты которыми можно пользоваться
        /// </summary>
        /// <param name="scanCode">Строка от сканера</param>
        /// <param name="code">Код ИНГР из Procat-a</param>
        /// <param name="action">Действие, производимое при операции</param>
        private static void UnpackScanCode([NotNull] string scanCode, out string code, out ProcatActions action)
        {
            // Попробуем сначала найти код
            if (string.IsNullOrEmpty(scanCode))
                throw new FormatException("Введён пустой код");

            // The bare two-character minimum only lets the checksum be read. A code with an empty
            // inventory part is rejected further down.
            if (scanCode.Length < 2)
                throw new FormatException("Неверный код группового инвентаря");

            // Вычислим контрольную сумму
            var checkSumm = ClaculateChecksumm(scanCode.Substring(0, scanCode.Length - 1));
            // int.Parse also throws FormatException on a non-digit last character, so such input
            // still ends up as a false result from TryUnpackScanCode.
            var codeCheckSumm = int.Parse(scanCode.Substring(scanCode.Length - 1, 1));
            if (checkSumm != codeCheckSumm)
                throw new FormatException("Неверный код группового инвентаря (контрольная сумма)");

            // Получим тип операции
            var pa = (ProcatActions)int.Parse(scanCode.Substring(0, 1));

            // Получим ИНГР код
            var sKod = scanCode.Substring(1, scanCode.Length - 2);

            // Отдадим ошибку если код операции не верный
            if (!Enum.IsDefined(typeof (ProcatActions), pa))
                throw new FormatException("Неверный код группового инвентаря (pa)");

            if (string.IsNullOrEmpty(sKod))
                throw new FormatException("Неверный код группового инвентаря (dbCode)");

            // Передадим проверенные и съюзаннные данные
            code = sKod;
            action = pa;
        }

        /// <summary>
        /// Вычисляет контрольную сумму переданой строки
        /// </summary>
        /// <param name="src">Исходная строка</param>
        /// <returns>Контрольная сумма</returns>
        private static int ClaculateChecksumm([NotNull] string src)
        {
            if (src == null) throw new ArgumentNullException("src");

            // The checksum is the sum of UTF-16 char values modulo 10, so it always yields one
            // decimal digit in 0..9.
            var result = 0;
            foreach (var c in src)
            {
                result += c;
            }

            return result%10;
        }

        #endregion

        #region Прямые операции по инвентарю

        /// <summary>
        /// Подготавливает добавление инвентаря в место
        /// </summary>
        /// <param name="stack">Стек транзакций</param>
        /// <param name="sp">Точка обслуживания</param>
        /// <param name="inv">Инвентарь</param>
        public static void PrepareInventoryAdd(
            [NotNull] TransactionStack stack, [NotNull] ServicePoint sp, [NotNull] Inventory inv)
        {

            // A single individual item is always added with an amount of exactly 1.
            PrepareInventoryAdd(stack, sp, inv, 1m);
        }

        /// <summary>
        /// Подготавливает добавление инвентаря в место
        /// </summary>
        /// <param name="stack">Стек транзакций</param>
        /// <param name="sp">Точка обслуживания</param>
        /// <param name="inv">Инвентарь</param>
        /// <param name="amount">Количество</param>
        public static void PrepareInventoryAdd(
            [NotNull] TransactionStack stack, [NotNull] ServicePoint sp, [NotNull] InventoryBase inv, decimal amount)
        {
            if (stack == null) throw new ArgumentNullException("stack");
            if (inv == null) throw new ArgumentNullException("inv");

            // A linked item is a single object and must move as exactly one unit while it is still
            // uncommitted. Group inventory instead must be new with a zero stored amount, so that
            // only the transaction sets the quantity.
            if (LinkedAttribute.IsLinked(inv))
            {
                AssertLinkedStockAmount(amount);

                if (!inv.IsNotCommitted)
                    throw new ArgumentException("inv.IsNotCommitted");
            }
            else
            {
                AssertNewGroupInventory(inv);
            }

            // The owner and the category must already be saved, because the transaction refers to
            // them.
            if (inv.Owner.IsNotCommitted)
                throw new ArgumentException("inv.Owner");
            if (inv.ProcatCategory.IsNotCommitted)
                throw new ArgumentException("inv.ProcatCategory");

            if (string.IsNullOrEmpty(inv.Code))
                throw new ArgumentException(CommonResources.InvenoryNoCode);

            // An addition is one-sided with no source, so stock appears at the service point from
            // nothing.
            TransactionController.AddToStack(
                stack, sp, TransactionType.OneSided, null, inv, amount, DateTimeExtensions.Now);
        }

        /// <summary>
        /// Подготавливает перемещение инвентаря (объединяя его с одноименным инвентарем)
        /// </summary>
        /// <param name="stack">Стек транзакций</param>
        /// <param name="sp">ТО</param>
        /// <param name="inventoryFrom">Инвентарь</param>
        /// <param name="to">На кого передаём или null - для удаления</param>
        /// <param name="amount">Количество</param>
        /// <param name="opTime">Время транзакции</param>
        public static InventoryBase PrepareInventoryMove(
            [NotNull] TransactionStack stack, [NotNull] ServicePoint sp, [NotNull] InventoryBase inventoryFrom,
            [CanBeNull] SuperAccount to, decimal amount, DateTime opTime)
        {
            var inv = inventoryFrom as Inventory;
            var invG = inventoryFrom as InventoryGroup;
            InventoryBase zzz;
            if (inv != null)
            {
                // The concrete type picks the kind of transaction: an individual item changes
                // owner, while a group quantity is split off.
                zzz = PrepareIndividualMove(stack, sp, inventoryFrom, to, amount, opTime, inv);
            }
            else if (invG != null)
            {
                zzz = PrepareGroupMove(stack, sp, inventoryFrom, to, amount, opTime, invG);
            }
            else
            {
                throw new InvalidOperationException("Тип инвентаря не поддерживается");
            }
            return zzz;
        }

        /// <summary>
        /// Подготавливает групповое перемещение
        /// </summary>
        private static InventoryBase PrepareGroupMove(
            TransactionStack stack, ServicePoint sp, InventoryBase inventoryАrom, SuperAccount to,
            decimal amount, DateTime opTime, InventoryGroup invG)
        {
            InventoryBase rs;
            InventoryBase inventoryFrom;
            InventoryBase inventoryTo;
            TransactionType transactionType;
            if (to != null)
            {
                // Moved group quantity joins a compatible group already held by the receiver. Only
                // when there is none is a new compatible group created for the receiver.
                var stock = (InventoryGroup)InventoryBase.GetCompatibleInventory(
                    invG, to.AccountStocks);

                // Если таковой инвентарь не найден,
                if (stock == null)
                {
                    stock = InventoryGroup.CreateCompatitableGroup(invG);
                    stock.Owner = to;
                }

                inventoryFrom = inventoryАrom;
                inventoryTo = stock;
                transactionType = TransactionType.DoubleSided;
                rs = stock;
            }
            else
            {
                inventoryFrom = inventoryАrom;
                inventoryTo = null;
                // When there is no target, the move is a one-sided write-off and nothing is
                // returned.
                transactionType = TransactionType.OneSided;
                rs = null;
            }

            TransactionController.AddToStack(stack, sp, transactionType, inventoryFrom, inventoryTo, amount, opTime);
            return rs;
        }

        /// <summary>
        /// Подготавливает индивидульное перемещение
        /// </summary>
        private static InventoryBase PrepareIndividualMove(
            TransactionStack stack, ServicePoint sp, InventoryBase inventoryАrom, 
            SuperAccount to, decimal amount, DateTime opTime, Inventory invI)
        {
            AssertLinkedStockAmount(amount);
            // The order here matters. The owner is swapped before cloning, so the clone keeps the
            // old owner as the source side, while the original object becomes the target side.
            invI.LastUse = opTime;
            var from = inventoryАrom.Owner;
            inventoryАrom.Owner = to;
            Inventory cloned = inventoryАrom.Clone<Inventory>(from);

            // Поскольку часто мета-данные отличаются по очереди объявления свойств
            // (вначале Id, в конце - логический ключ), то метод Clone не может скопировать
            // Id. Соответственно, тут приходится копировать id сами.
            cloned.Id = inventoryАrom.Id;
            cloned.Owner = from;

            InventoryBase inventoryFrom = cloned;
            InventoryBase inventoryTo = inventoryАrom;
            TransactionController.AddToStack(
                stack, sp, TransactionType.Linked, inventoryFrom, inventoryTo, amount, opTime);
            return inventoryTo;
        }

        /// <summary>
        /// Добавляет инвентарь в место
        /// </summary>
        /// <param name="sp">Точка обслуживания</param>
        /// <param name="inv">Инвентарь</param>
        /// <param name="place">Где добавить</param>
        /// <param name="amount">Количество</param>
        public static void InventoryAdd(
            [NotNull] ServicePoint sp, [NotNull] InventoryBase inv, [CanBeNull] Geography place, decimal amount = 1m)
        {
            if (inv == null)
                throw new ArgumentNullException("inv");

            // A zero amount passes this check; only negative amounts are rejected.
            if (amount < 0)
                throw new ArgumentException("amount должен быть больше нуля", "amount");

            if (LinkedAttribute.IsLinked(inv))
            {
                AssertLinkedStockAmount(amount);
            }
            else
            {
                AssertNewGroupInventory(inv);
            }
            
            // The stack for an addition has no source account and uses the inventory's owner as
            // the destination.
            var stack = CreateTransactionStack(place, null, inv.Owner);

            PrepareInventoryAdd(stack, sp, inv, amount);

            TransactionController.ProvideTransaction(stack);
        }

        /// <summary>
        /// Проверяет сумму для линкованных остатков
        /// </summary>
        private static void AssertLinkedStockAmount(decimal amount)
        {
            if (amount != 1)
                throw new ArgumentException(Resources.Amount_must_be_1_for_linked_stocks, "amount");
        }

        /// <summary>
        /// Проверки групп инвентаря
        /// </summary>
        private static void AssertNewGroupInventory(InventoryBase inv)
        {
            // This applies only to uncommitted objects, so a committed group can be topped up
            // whatever its current amount.
            if (inv.IsNotCommitted && inv.Amount != 0)
                throw new ArgumentException("При добавлении нового инвентаря, его количество в объекте должно быть 0", "inv");
        }

        private static TransactionStack CreateTransactionStack(Geography place, SuperAccount source, SuperAccount dest)
        {
            return new TransactionStack(source, dest)
            {
                CurrentPlace = place
            };
        }

        /// <summary>
        /// Указывает на передвижение инвентаря
        /// </summary>
        /// <param name="sp">Т.О.</param>
        /// <param name="invFrom">Что двигаем</param>
        /// <param name="target">Куда</param>
        /// <param name="place">В какую локацию</param>
        /// <param name="amount"></param>
        public static void InventoryMove(
            [NotNull] ServicePoint sp, [NotNull] InventoryBase invFrom,
            [CanBeNull] SuperAccount target, [CanBeNull]Geography place, decimal amount = 1m)
        {
            if (invFrom == null)
                throw new ArgumentNullException("invFrom");

            if (LinkedAttribute.IsLinked(invFrom))
            {
                AssertLinkedStockAmount(amount);
            }

            if (invFrom.IsNotCommitted)
                throw new ArgumentException("from.IsNotCommitted");

            if (invFrom.Owner.IsNotCommitted)
                throw new ArgumentException("from.Owner");

            if (target != null && target.IsNotCommitted)
                throw new ArgumentException("target");

            if (invFrom.ProcatCategory.IsNotCommitted)
                throw new ArgumentException("from.ProcatCategory");

            if (string.IsNullOrEmpty(invFrom.Code))
                throw new ArgumentException(CommonResources.InvenoryNoCode);

            // A move reads the saved owner as the source. An owner changed earlier but not yet
            // saved would make the source wrong.
            if (invFrom.IsDirtyMember(AccountStockBase.PropNameOwner))
                throw new ArgumentException("Владелец инвентаря был изменён ранее");

            var stack = CreateTransactionStack(place, invFrom.Owner, target);

            // One timestamp is taken for the whole move and shared by every transaction it
            // prepares.
            var opTime = DateTimeExtensions.Now;

            PrepareInventoryMove(stack, sp, invFrom, target, amount, opTime);

            TransactionController.ProvideTransaction(stack);
        }

        /// <summary>
        /// Убирает из места
        /// </summary>
        /// <param name="sp">Точка обслуживания</param>
        /// <param name="from">Инвентарь, который "выводим"</param>
        /// <param name="amount">Количество</param>
        /// <param name="place">Где вывести</param>
        /// <remarks>Стоимость данного транспортного средства будет списана со склада</remarks>
        public static void InventoryRemove(
            [NotNull] ServicePoint sp, [NotNull] InventoryBase from, decimal amount, [CanBeNull] Geography place)
        {
            SuperAccount ownerNull = null;

            if (LinkedAttribute.IsLinked(from))
            {
                // Linked items are removed by handing them to a special empty account. Group stock
                // is removed with a null target, which writes the amount off.
                ownerNull = SkiObjectsHelper.SaNull;
                if (from.Owner.Id == ownerNull.Id)
                    throw new InvalidOperationException("Уже удалён");
            }

            InventoryMove(sp, from, ownerNull, place, amount);
        }

        /// <summary>
        /// Убирает из места
        /// </summary>
        /// <param name="sp">Точка обслуживания</param>
        /// <param name="from">Инвентарь, который "выводим"</param>
        /// <param name="place">Где вывести</param>
        /// <remarks>Стоимость данного транспортного средства будет списана со склада</remarks>
        public static void InventoryRemove(
            [NotNull] ServicePoint sp, [NotNull] Inventory from, [CanBeNull] Geography place)
        {
            InventoryRemove(sp, from, 1, place);
        }
    }

        #endregion
}
