namespace Belvinix.Core.Controllers.TransactionStuff
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;

  using Belvinix.Core.Data.Model;
  using Belvinix.Core.Data.Model.Base;

  /// <summary>
  /// Класс, определяющий действие с остатком.
  /// </summary>
  [DebuggerDisplay("Action {Type}. {ActionStock}. Info: {Info}")]
  internal class StockAction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="StockAction"/> class.
    /// </summary>
    /// <param name="stock">Остаток, с которым производится действие.</param>
    /// <param name="ti">Info о транзакции.</param>
    /// <param name="type">Тип действия.</param>
    public StockAction(AccountStock stock, TransactionInfo ti, ActionType type)
    {
      this.ActionStock = stock;
      this.Info = ti;
      this.Type = type;
    }

    /// <summary>
    /// Действие с остатком.
    /// </summary>
    public AccountStock ActionStock { get; private set; }

    /// <summary>
    /// Информация о транзакции.
    /// </summary>
    public TransactionInfo Info { get; private set; }

    /// <summary>
    /// Тип действия (вставка или обновление).
    /// </summary>
    public ActionType Type { get; private set; }

    /// <summary>
    /// Тип действия с остатком.
    /// </summary>
    public enum ActionType
    {
      /// <summary>
      /// Вставка.
      /// </summary>
      Insert,

      /// <summary>
      /// Обновление или вставка.
      /// </summary>
      InsertOrUpdate,

      /// <summary>
      /// Обновление.
      /// </summary>
      Update
    }

    /// <summary>
    /// Класс для сравнения нескольких действий над остатками для установления порядка их выполнения.
    /// </summary>
    public class Comparer : IComparer<StockAction>
    {
      /// <summary>
      /// Single shared instance; the private constructor keeps callers on Instance.
      /// </summary>
      private static readonly Comparer _instance = new Comparer();

      private Comparer()
      {
      }

      /// <summary>
      /// Один и единственный разрешённый экземпляр этого класса.
      /// </summary>
      public static Comparer Instance
      {
        get { return _instance; }
      }

      #region IComparer<StockAction> Members

      /// <summary>
      /// Сравнивает два действия с остатками.
      /// </summary>
      /// <param name="x">Первое действие с остатком.</param>
      /// <param name="y">Второе действие с остатком.</param>
      /// <returns>Результат сравнения, определяющий порядок выполнения действий.</returns>
      public int Compare(StockAction x, StockAction y)
      {
        // Null actions are rejected outright; only a null ActionStock inside an action is ordered.
        if (x == null)
        {
          throw new ArgumentNullException("x");
        }
        if (y == null)
        {
          throw new ArgumentNullException("y");
        }

        if (x.ActionStock == null && y.ActionStock == null)
        {
          throw new ArgumentException("Оба операнда не могут быть null");
        }

        // An action without a stock sorts before any action that has one; two such actions are
        // refused rather than treated as equal.
        if (x.ActionStock == null && y.ActionStock != null)
        {
          return -1;
        }

        if (x.ActionStock != null && y.ActionStock == null)
        {
          return 1;
        }

        // разные идентификаторы важнее
        int result = x.ActionStock.Id - y.ActionStock.Id;

        if (result == 0)
        {
          // если получилось, что идентификаторы равны
          // проверяем тип действия с остатком
          // - вставка в первую очередь
          // - потом обновление

          int ordinalXType = (x.Type == ActionType.Update) ? 2 : 0;
          int ordinalYType = (y.Type == ActionType.Update) ? 2 : 0;

          result = ordinalXType - ordinalYType;

          if (result == 0)
          {
            // если получилось, что типы действий равны
            // проверяем тип остатка
            result = StockNameTransactionsComparer.Instance.Compare(x.ActionStock.StockType, y.ActionStock.StockType);
          }
        }

        return result;
      }

      #endregion
    }
  }
}
