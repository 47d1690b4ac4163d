namespace Belvinix.Core.Controllers.TransactionStuff
{
  using System;

  using Belvinix.Common.Misc.JetBrains.Annotations;

  using Belvinix.Core.Data.Model.Accounting;
  using Belvinix.Core.Data.Model.Facilities;
  using Belvinix.Core.Data.Model.Misc;
  using Belvinix.Core.Data.Model.PaidZones;
  using Belvinix.Core.Data.Model.ServicePoints.Base;
  using Belvinix.Core.Data.Model.Seller;
  using Core.Transaction;
  using Belvinix.Core.Data.Model.Base;
  using Belvinix.Core.Data.Model.Tariffs;

  /// <summary>
  /// Класс, получающий информацию о транзакции.
  /// </summary>
  public sealed class TransactionInfo
  {
    private readonly Stock _from;
    private readonly PriceContext _priceContext;
    private readonly PriceStack _priceStack;
    private readonly AccountStock _to;
    private readonly TransactionType _transactionType;

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionInfo"/> class.
    /// </summary>
    /// <param name="sp">Точка обслуживания, в которой была произведена транзакция.</param>
    /// <param name="from">С какого склада.</param>
    /// <param name="to">На какой склад.</param>
    /// <param name="amount">На какую сумму.</param>
    /// <param name="place">Место.</param>
    /// <param name="transactionType">Тип транзакции.</param>
    /// <param name="fromSa">С какого аккаунта (суперсчета).</param>
    /// <param name="toSa">На какой аккаунт (суперсчет).</param>
    /// <param name="time">Время совершения транзакции.</param>
    /// <param name="isOffline">Выполнялась ли транзакция в автономном режиме.</param>
    /// <param name="needOmChange">Надо ли учитывать сдачу.</param>
    /// <param name="priceStack">Стек объектов, который определяет цену.</param>
    /// <param name="priceContext">Контекст определения цены.</param>
    public TransactionInfo(ServicePoint sp, AccountStock from, AccountStock to, decimal amount, Geography place,
                           TransactionType transactionType, SuperAccount fromSa, SuperAccount toSa, DateTime time, bool isOffline, bool needOmChange = true,
                           PriceStack priceStack = null, PriceContext priceContext = null)
    {
      ServicePoint = sp;
      _from = from;
      Amount = amount;
      _to = to;
      _transactionType = transactionType;
      FromSuperAccount = fromSa;
      ToSuperAccount = toSa;
      NeedOmChange = needOmChange;
      Place = place;
      IsOffline = isOffline;
      Time = time;
      _priceStack = priceStack;
      _priceContext = priceContext;

      // Validation runs after every field is assigned, because it reads FromSuperAccount,
      // ToSuperAccount and TransactionType.
      Validate();
    }

    /// <summary>
    /// Place
    /// </summary>
    [CanBeNull]
    public Geography Place { get; set; }

    /// <summary>
    /// Получить контекст определения цены.
    /// </summary>
    public PriceContext PriceContext
    {
      get { return _priceContext; }
    }

    /// <summary>
    /// Стэк объектов, определяющих цену
    /// </summary>
    public PriceStack PriceStack
    {
      get { return _priceStack; }
    }

    /// <summary>
    /// Надо ли учитывать сдачу.
    /// </summary>
    public bool NeedOmChange { get; private set; }

    /// <summary>
    /// Откуда перемещается.
    /// </summary>
    public AccountStock From
    {
      // The from stock is stored as Stock but exposed as AccountStock; the cast yields null for a
      // stock of any other kind.
      get { return _from as AccountStock; }
    }

    /// <summary>
    /// Получает / задает вид операции, выполняемой в рамках транзакции. 
    /// </summary>
    public Stock OperationStock { get; set; }

    /// <summary>
    /// Куда перемещается.
    /// </summary>
    [CanBeNull]
    public AccountStock To
    {
      get { return _to; }
    }

    /// <summary>
    /// Сумма.
    /// </summary>
    public decimal Amount { get; internal set; }

    /// <summary>
    /// Тип транзакции.
    /// </summary>
    public TransactionType TransactionType
    {
      get { return _transactionType; }
    }

    /// <summary>
    /// Является ли транзакция следующей в мастер-транзакции.
    /// </summary>
    public bool NextMasterTransaction
    {
      // True only for OpenMasterTransaction, the same type ToString reports as opening a master
      // transaction.
      get { return TransactionType == TransactionType.OpenMasterTransaction; }
    }

    /// <summary>
    /// Суперсчет, с которого происходит транзакция.
    /// </summary>
    public SuperAccount FromSuperAccount { get; private set; }

    /// <summary>
    /// Суперсчет, на который происходит транзакция.
    /// </summary>
    public SuperAccount ToSuperAccount { get; private set; }

    /// <summary>
    /// Время совершения операций.
    /// </summary>
    public DateTime Time { get; private set; }

    /// <summary>
    /// Выполнялась ли транзакция в автономном режиме.
    /// </summary>
    public bool IsOffline { get; private set; }

    /// <summary>
    /// Получает / задает идентификатор позиции в бланке товара, к которому относится транзакция
    /// (может быть null, если операция не была связана с бланком товара).
    /// </summary>
    public int? CheckDetailId { get; set; }

    /// <summary>
    /// Получает / задает информацию о проданном товаре (может быть null, например для ориентирования на место).
    /// </summary>
    public ICheckDetailId Goods { get; set; }

    /// <summary>
    /// Была ли это операция оплаты проносом.
    /// </summary>
    /// <remarks>
    /// Пока имеет смысл только при операции платного посещения.
    /// </remarks>
    public bool IsPass
    {
      get
      {
        // A pass requires a from stock owned by an organization and being a Facility or
        // PaidZoneVisit; Owner must be non-null whenever From is set.
        return From != null && From.Owner.IsOrganization && (From is Facility || From is PaidZoneVisit);
      }
    }

    /// <summary>
    /// Точка обслуживания, в которой была произведена транзакция.
    /// </summary>
    public ServicePoint ServicePoint { get; private set; }

    /// <summary>
    /// Проверить корректность внутреннего состояния информации о транзакции.
    /// </summary>
    private void Validate()
    {
      // Every type except InsertOrUpdate and OpenMasterTransaction needs at least one super account;
      // one side alone is enough.
      if (TransactionType != TransactionType.InsertOrUpdate && TransactionType != TransactionType.OpenMasterTransaction
          && FromSuperAccount == null && ToSuperAccount == null)
      {
        throw new ArgumentNullException("FromSuperAccount && ToSuperAccount");
      }
    }

    /// <summary>
    /// The to string.
    /// </summary>
    /// <returns>The str.</returns>
    public override string ToString()
    {
      string str;

      // An opening master transaction prints only a fixed label, without accounts or amount.
      if (TransactionType == TransactionType.OpenMasterTransaction)
        str = "Transaction : Open Master Transaction";
      else
      {
        AccountStock from = From;
        AccountStock to = To;

        // The suffix marks an operatable owner as "cli", any other owner as "org", and is empty
        // when the stock is absent.
        string fromStr = from != null ? string.Format("({0})", from.Owner.IsOperatable ? "cli" : "org") : string.Empty;
        string toStr = to != null ? string.Format("({0})", to.Owner.IsOperatable ? "cli" : "org") : string.Empty;

        str = string.Format(
          "Transaction : from {0}{5}, to {1}{6}. Amount={2}, Type {3} {4}", from, to,
          Amount, TransactionType, NeedOmChange ? "OM change" : string.Empty, fromStr, toStr);
      }

      return str;
    }
  }
}
