namespace Belvinix.Core.Controllers.TransactionStuff
{
  using System;
  using System.Text;

  using ALVITIA.Common;
  using ALVITIA.Common.Exceptions;

  /// <summary>
  /// Источник информации об исключении, возникающем в ходе исполнения транзакции.
  /// </summary>
  internal class TransactionReportSource : IReportPartSource
  {
    #region Implementation of IReportPartSource

    /// <summary>
    /// Стэк транзакций, при исполнении которых возникла ошибка.
    /// </summary>
    public TransactionStack Stack { get; set; }

    /// <summary>
    /// Возвращает строку для печати в журнал об обработке исключений.
    /// </summary>
    /// <returns>Строка для печати в журнале об обработке исключений.</returns>
    public string GetReportPart()
    {
      StringBuilder sb = new StringBuilder();

      // A null Stack means the failure happened outside a transaction, and the report says so
      // instead of listing items.
      if (this.Stack != null)
      {
        sb.AppendLine("Исключение произошло при выполнении транзакции.");

        TransactionStack transactions = this.Stack;

        // The header has no line break, so the first item follows it on the same line.
        sb.AppendFormat("TransactionStack ({0} items):", transactions.Count);

        for (int i = 0; i < transactions.Count; i++)
        {
          sb.AppendFormat("[{0}] {1}, Amount= {2}", i, transactions[i].TransactionType, transactions[i].Amount);
          sb.AppendLine();
          // The object cast lets the null-coalescing operator substitute the "<NULL>" text for a
          // missing account.
          sb.AppendFormat("  From: {0}", (object)transactions[i].From ?? "<NULL>");
          sb.AppendLine();
          sb.AppendFormat("  To: {0}", (object)transactions[i].To ?? "<NULL>");
          sb.AppendLine();
        }
      }
      else
      {
        sb.AppendLine("Исключение произошло не при выполнении транзакции.");
      }

      return sb.ToString();
    }

    /// <summary>
    /// Возвращает название источника информации для печати в журнал об обработке исключений.
    /// </summary>
    /// <returns>Название источника информации.</returns>
    public string ReportPartSourceName
    {
      get { return "Ski transaction"; }
    }

    #endregion
  }
}
