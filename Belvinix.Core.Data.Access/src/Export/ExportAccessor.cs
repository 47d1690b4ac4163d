/*
 * Collects accounting data from the database and shapes it into a `SkiExportData` package. The
 * package holds organizations, printers, clients, service points, categories, checks with their
 * details and payments, pay types, and operations. `GetExportData` opens one `DbManager` and calls
 * each `Select*` method over a window from `from` inclusive to `to` exclusive. `SelectOperations`
 * turns transaction details into per-transaction `Operation` records, sorting each movement into
 * Sell, Return, Pay, Income or Outcome. When grouping is requested, `GetGroupedOperations` merges
 * operations with matching entry layouts, and `AreSame` checks that the merge kept every category
 * and stock-type total.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BLToolkit.Common;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Common;
using Belvinix.Common.Export;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Properties;

using Belvinix.Common.Misc.Extensions;
using Resources = Belvinix.Core.Data.Access.Properties.Resources;

namespace Belvinix.Core.Data.Access.Export
{
  using System;

  using BLToolkit.Data;
  using BLToolkit.Data.Linq;

  using Belvinix.Core.Data.Model;
  using Belvinix.Core.Data.Model.Accounting;
  using Belvinix.Core.Data.Model.Misc;
  using Belvinix.Core.Data.Model.Transactions;

  using StockName = global::Belvinix.Common.StockName;
  using Organization = global::Belvinix.Common.Export.SkiExportData.Organization;
  using Printer = global::Belvinix.Common.Export.SkiExportData.Printer;
  using Client = global::Belvinix.Common.Export.SkiExportData.Client;
  using ServicePoint = global::Belvinix.Common.Export.SkiExportData.ServicePoint;
  using Category = global::Belvinix.Common.Export.SkiExportData.Category;
  using Operation = global::Belvinix.Common.Export.SkiExportData.Operation;
  using CheckPayType = global::Belvinix.Common.Export.SkiExportData.CheckPayType;

  #region Partial Class ExportAccessor

  public partial class ExportAccessor : DataAccessor
  {
    #region Method: Static

    /// <summary>
    /// Builds the accessor through the BLToolkit `DataAccessor` factory.
    /// </summary>
    public static ExportAccessor CreateInstance()
    {
      return DataAccessor.CreateInstance<ExportAccessor>();
    }

    /// <summary>
    /// Builds the accessor bound to the given `DbManager`, so its queries run on that manager's
    /// connection; `GetExportData` relies on this.
    /// </summary>
    public static ExportAccessor CreateInstance(DbManager db)
    {
      return DataAccessor.CreateInstance<ExportAccessor>(db);
    }

    #endregion

    #region Methods: Public

    /// <summary>
    /// Only super accounts of type Organization count; their Ids are also used by
    /// `SelectOperations` to decide the direction of a movement.
    /// </summary>
    public List<Organization> SelectOrganizations(DbManager db)
    {
      return db.GetTable<SuperAccount>()
        .Where(_ => _.Type == Belvinix.Common.SuperAccountType.Organization)
        .Select(_ => new Organization { Id = _.Id, Name = _.Name })
        .ToList();
    }

    public List<Printer> SelectPrinters()
    {
      return this.Exec(SelectPrinters);
    }

    public List<Printer> SelectPrinters(DbManager db)
    {
      return db.GetTable<Kkm>()
        .Select(_ => new Printer
                       {
                         PrinterId = _.Id,
                         Active = _.Active,
                         Model = _.Model,
                         Name = _.Name,
                         PosNumber = _.PosNumber,
                         OwnerId = _.SuperAccountId,
                         RegistrationNumber = _.RegistrationNumber,
                         VendorNumber = _.VendorNumber
                       })
        .ToList();
    }

    public List<Organization> SelectOrganizations()
    {
      return this.Exec(SelectOrganizations);
    }

    /// <summary>
    /// Returns clients whose last transaction falls in the half-open window. Each client is then
    /// filled with its personal info where a matching record exists.
    /// </summary>
    public List<Client> SelectClients(DbManager db, DateTime from, DateTime to)
    {
      var superAccounts = db.GetTable<SuperAccount>()
        .Where(_ => _.Type == Belvinix.Common.SuperAccountType.Client && _.LastTransactionTime >= from && _.LastTransactionTime < to);

      var clients = superAccounts
        .Select(_ => new Client { Id = _.Id, IsStuff = _.IsStuff })
        .ToList();

      // The Id index lets each personal-info row find its client in constant time.
      // `Dictionary.Add` throws if two clients share an Id.
      var clientsDictionary = new Dictionary<int, Client>(clients.Count);
      clients.ForEach(a => clientsDictionary.Add(a.Id, a));

      // Loads every personal-info record, not only those of the selected clients. Rows whose
      // `SuperAccountId` is not in the index are skipped.
      var infos = PersonalInfoAccessor.CreateInstance().SelectAll();

      foreach (var personalInfo in infos)
      {
        Client client;
        if (clientsDictionary.TryGetValue(personalInfo.SuperAccountId, out client))
        {
          // Copies the personal-info fields onto the existing `Client` object, so the list
          // returned below carries the merged data.
          Map.ObjectToObject(personalInfo, client);
        }
      }
      return clients;
    }

    public List<Client> SelectClients(DateTime from, DateTime to)
    {
      return this.Exec(SelectClients, from, to);
    }

    public List<ServicePoint> SelectServicePoints(DbManager db)
    {
      return db.GetTable<Belvinix.Core.Data.Model.ServicePoints.Base.ServicePoint>()
        .Select(_ => new ServicePoint
                       {
                         Id = _.Id,
                         IsInternal = _.IsInternal,
                         OrganizationId = _.SuperAccount.Id,
                         Name = _.Name,
                         Type = _.SpType
                       })
        .ToList();
    }

    public List<ServicePoint> SelectServicePoints()
    {
      return this.Exec(SelectServicePoints);
    }

    /// <summary>
    /// Returns all categories, but throws an `ExportException` listing the names of those still
    /// lacking an NN. With `useIdAsNn`, an empty NN has already been replaced by the Id, so no
    /// category fails.
    /// </summary>
    public List<Category> SelectCategories(DbManager db, bool useIdAsNn)
    {
      var categories = (Categories(db, useIdAsNn)).ToList();

      // These are the categories whose NN is still null or empty after the substitution in
      // `Categories`.
      var earnings = categories.Where(a => string.IsNullOrEmpty(a.NN))
        .ToList();

      if (earnings.Count > 0)
      {
        var builder = new StringBuilder();
        builder.AppendLine(Resources.ExportAccessor_NNNotSet);
        foreach (Category category in earnings)
        {
          builder.AppendLine(category.Name);

        }
        throw new ExportException(builder.ToString());

      }

      return categories;
    }

    /// <summary>
    /// Projection shared by `SelectCategories` and `SelectOperations`. For example, category 7 with
    /// an empty NN gets NN "7" when `useIdAsNn` is true and keeps the empty NN otherwise.
    /// </summary>
    private static IQueryable<Category> Categories(DbManager db, bool useIdAsNn)
    {
      return db.GetTable<Belvinix.Core.Data.Model.Accounting.Category>()
        .Select(_ => new Category
                       {
                         Id = _.Id,
                         Name = _.Name,
                         NN = string.IsNullOrEmpty(_.NN) && useIdAsNn ? _.Id.ToString() : _.NN,
                         StockType = _.StockType
                       });
    }

    public List<Category> SelectCategories(bool useIdAsNn)
    {
      return this.Exec(SelectCategories, useIdAsNn);
    }

    /// <summary>
    /// Limits the master transactions to `from` inclusive and `to` exclusive, then delegates to the
    /// queryable overload.
    /// </summary>
    public List<Operation> SelectOperations(DbManager db, DateTime from, DateTime to, bool useIdAsNn)
    {
      var transactions = db.GetTable<MasterTransaction>()
        .Where(_ => _.TransTime >= from && _.TransTime < to);
      return SelectOperations(db, transactions, useIdAsNn);
    }

    public List<Operation> SelectOperations(List<int> ids, bool useIdAsNn)
    {
      return this.Exec(SelectOperations, ids, useIdAsNn);
    }

    /// <summary>
    /// Selects master transactions by explicit Id. `ids.Contains` is translated into the SQL query.
    /// </summary>
    public List<Operation> SelectOperations(DbManager db, List<int> ids, bool useIdAsNn)
    {
      var transactions = db.GetTable<MasterTransaction>()
        .Where(_ => ids.Contains(_.Id));
      return SelectOperations(db, transactions, useIdAsNn);
    }

    /// <summary>
    /// Операции по транзакциям: по одной на мастер-транзакцию. Перемещение товара клиенту - продажа (Sell), от
    /// клиента - возврат (Return); средство оплаты, ушедшее со счёта на счёт, - оплата (Pay), появившееся на
    /// счёте - приход (Income), списанное - расход (Outcome). Категории без NN (при useIdAsNn - с Id вместо NN)
    /// не выгружаются.
    /// </summary>
    public List<Operation> SelectOperations(DbManager db, IQueryable<MasterTransaction> transactions, bool useIdAsNn)
    {
      // Any failure other than an `ExportException` is rewrapped as one, carrying the original
      // message, so callers only need to handle `ExportException`.
      try
      {
        // Ids of categories that end up with a non-empty NN; entries in any other category are
        // dropped below.
        var categories = new HashSet<int>(Categories(db, useIdAsNn).Where(_ => _.NN != null && _.NN != "").Select(_ => _.Id));
        var stocks = db.GetTable<Belvinix.Core.Data.Model.Base.AccountStock>();
        // Left joins both the source stock and the target stock, so either side may be null. A
        // null source means the amount appeared, and a null target means it was written off.
        var details = (from d in db.GetTable<TransactionDetail>()
                       join m in transactions on d.MasterTransactionId equals m.Id
                       from sf in stocks.Where(_ => _.Id == d.StockInfoFrom.Id).DefaultIfEmpty()
                       from st in stocks.Where(_ => _.Id == d.StockInfoTo.Id).DefaultIfEmpty()
                       select new
                       {
                         m.Id, m.TransTime, ServicePointId = (int?)m.ServicePoint.Id, m.CheckDetailId, d.Amount,
                         d.SuperAccountIdFrom, d.SuperAccountIdTo,
                         FromType = (StockName?)sf.StockType, FromCategory = (int?)sf.StockCategory.Id,
                         ToType = (StockName?)st.StockType, ToCategory = (int?)st.StockCategory.Id
                       }).ToList();
        // Maps service point Id to organization Id, used to attach an organization to each
        // operation.
        var servicePoints = SelectServicePoints(db).ToDictionary(_ => _.Id, _ => _.OrganizationId);
        var organizations = new HashSet<int>(SelectOrganizations(db).Select(_ => _.Id));

        var result = new List<Operation>();
        // One operation per master transaction, in ascending Id order. The header fields are read
        // from the first detail row.
        foreach (var group in details.GroupBy(_ => _.Id).OrderBy(_ => _.Key))
        {
          var first = group.First();
          var operation = new Operation { Id = first.Id, TransTime = first.TransTime, CheckDetailId = first.CheckDetailId ?? 0 };
          // A service point that is missing or unknown leaves `ServicePointId` and
          // `OrganizationId` at their defaults. `GetExportData` treats a `ServicePointId` of 0 as
          // having no service point.
          if (first.ServicePointId != null && servicePoints.ContainsKey(first.ServicePointId.Value))
          {
            operation.ServicePointId = first.ServicePointId.Value;
            operation.OrganizationId = servicePoints[operation.ServicePointId];
          }
          foreach (var d in group)
          {
            // A missing side is filled from the other side. If both stock types are null, `.Value`
            // throws and the catch below turns this into an `ExportException`.
            var type = GetGoodStockType((d.FromType ?? d.ToType).Value, (d.ToType ?? d.FromType).Value);
            // Движение идёт к клиенту, если получатель - не организация (или отправителя нет).
            var toGood = d.ToType != null && (d.FromType == null || !organizations.Contains(d.SuperAccountIdTo));
            // The category and client come from the receiving side for movements toward a client,
            // and from the sending side otherwise.
            var entry = new Operation.Entry
                        {
                          StockType = type,
                          CategoryId = (toGood ? d.ToCategory : d.FromCategory) ?? 0,
                          Amount = d.Amount,
                          ClientId = toGood ? d.SuperAccountIdTo : d.SuperAccountIdFrom
                        };
            // Entries whose category lacks an NN, including category 0 when no category was found,
            // are silently skipped.
            if (!categories.Contains(entry.CategoryId))
              continue;
            // Goods go to Sell when moving toward a client and to Return otherwise. Pay means are
            // classified by which side is missing.
            if (type.IsGood())
              (toGood ? operation.Sell : operation.Return).Add(entry);
            else if (d.FromType == null)
              operation.Income.Add(entry);
            else if (d.ToType == null)
              operation.Outcome.Add(entry);
            else
            {
              // For a pay means moved between two accounts, the client is always the sender,
              // whatever `toGood` computed.
              entry.ClientId = d.SuperAccountIdFrom;
              operation.Pay.Add(entry);
            }
          }
          // Transactions whose entries were all filtered out produce no operation.
          if (operation.Sell.Count + operation.Return.Count + operation.Pay.Count + operation.Income.Count + operation.Outcome.Count > 0)
            result.Add(operation);
        }
        return result;
      }
      catch (ExportException)
      {
        throw;
      }
      catch (Exception ex)
      {
        throw new ExportException(string.Format(Resources.ExportAccessor_SelectOperations_GeneralError, ex.Message));
      }
    }

    /// <summary>
    /// Picks the stock type that represents a movement. If the types are equal, that type is used.
    /// If the first is a pay type and the second a good, the good wins. In every other case the
    /// first type is used. For example, (Pay, Good) gives Good, while (Good, Pay) also gives Good
    /// because the first type is kept.
    /// </summary>
    private static StockName GetGoodStockType(StockName stockName1, StockName stockName2)
    {
      if (stockName1 == stockName2)
      {
        return stockName1;
      }
      if (stockName1.IsPay() && stockName2.IsGood())
      {
        return stockName2;
      }
      return stockName1;
    }

    public List<Operation> SelectOperations(DateTime from, DateTime to, bool useIdAsNn)
    {
      return this.Exec(SelectOperations, from, to, useIdAsNn);
    }

    /// <summary>
    /// Merges operations into fewer records. It groups them by organization, then by service point,
    /// then by the sequence of entry keys in each list. Each resulting group becomes a single
    /// operation with Id 0 whose amounts are summed.
    /// </summary>
    public static List<Operation> GetGroupedOperations(List<Operation> source)
    {
      // Sums amounts per category and stock type. The output entries carry only `Amount`,
      // `CategoryId` and `StockType`, so `ClientId` is not kept after grouping.
      Func<IEnumerable<Operation.Entry>, List<Operation.Entry>> b =
        src => src.GroupBy(e => e.CategoryId)
              .Select(grCat => new
                               {
                                 CategoryId = grCat.Key,
                                 Entries = (grCat.GroupBy(g => g.StockType)
                                             .Select(grSt => new Operation.Entry
                                                             {
                                                               Amount =
                                                                 grSt.Sum(a => a.Amount),
                                                               CategoryId = grCat.Key,
                                                               StockType = grSt.Key
                                                             }))
                               })
              .SelectMany(a => a.Entries).ToList();

      var bb = source.GroupBy(op => op.OrganizationId)
        .Select(grOrg => new
                         {
                           OrganizationId = grOrg.Key,
                           Operations = grOrg.GroupBy(o => o.ServicePointId)
                                          .Select(grSp => new
                                                          {
                                                            OrganizationId = grOrg.Key,
                                                            ServicePointId = grSp.Key,
                                                            Operations = grSp.ToList()
                                                          })
                         })
        .ToList();

      var list = new List<Operation>();

      // `int.MinValue` separates the five lists in the compound key. Without it, an entry in
      // Income could produce the same key as the same entry in Outcome.
      var sep = new[] { int.MinValue };

      // The key follows the order of entries within each list, and grouping relies on
      // `CompoundValue` equality. Two operations with the same entries in a different order fall
      // into separate groups.
      Func<Operation, CompoundValue> func =
        l => new CompoundValue(l.Income.Select(a => a.GetKey())
                         .Concat(sep)
                         .Concat(l.Outcome.Select(a => a.GetKey()))
                         .Concat(sep)
                         .Concat(l.Pay.Select(a => a.GetKey()))
                         .Concat(sep)
                         .Concat(l.Return.Select(a => a.GetKey()))
                         .Concat(sep)
                         .Concat(l.Sell.Select(a => a.GetKey())).Select(a => (object)a).ToArray());

      foreach (var one in bb)
      {
        foreach (var two in one.Operations)
        {
          // A local copy of the loop variable for use inside the lambdas below.
          var two1 = two;
          var groups = two1.Operations.GroupBy(func).Select(a => new { Key = a.Key, Operations = a.ToList() })
            .AsParallel().ToList();

          foreach (var @group in groups)
          {
            // A merged operation has Id 0 and no `TransTime` or `CheckDetailId` set, because it
            // stands for several transactions.
            var operation = new Operation
                            {
                              Id = 0,
                              OrganizationId = two.OrganizationId,
                              ServicePointId = two.ServicePointId,
                              Income = b(group.Operations.SelectMany(a => a.Income)),
                              Outcome = b(@group.Operations.SelectMany(a => a.Outcome)),
                              Pay = b(@group.Operations.SelectMany(a => a.Pay)),
                              Return = b(@group.Operations.SelectMany(a => a.Return)),
                              Sell = b(@group.Operations.SelectMany(a => a.Sell))
                            };
            list.Add(operation);
          }
        }
      }
      return list;
    }

    /// <summary>
    /// Builds the whole export package within one `DbManager`. Operations can be filtered to
    /// non-internal service points and optionally grouped; grouped output is verified against the
    /// ungrouped totals.
    /// </summary>
    public static SkiExportData GetExportData(DateTime from, DateTime to, bool grouped, bool ignoreInternal,
      bool exportClients, bool useIdAsNn)
    {
      using (var db = new DbManager())
      {
        ExportAccessor accessor = CreateInstance(db);
        // Drops seconds and below, so 10:15:42.5 becomes 10:15:00. The same truncated bounds are
        // stored in `data` and used by every query.
        from = new DateTime(from.Year, from.Month, from.Day, from.Hour, from.Minute, 0);
        to = new DateTime(to.Year, to.Month, to.Day, to.Hour, to.Minute, 0);

        var data = new SkiExportData
                   {
                     From = @from,
                     To = @to,
                     Grouped = grouped,
                     InternalsIgnored = ignoreInternal,
                     ExportTime = Belvinix.Common.Misc.Extensions.System.DateTimeExtensions.Now
                   };

        // Clients are exported only for ungrouped data, because grouped entries carry no client.
        if (!grouped & exportClients)
        {
          data.Clients = accessor.SelectClients(from, to);
        }

        data.Categories = accessor.SelectCategories(useIdAsNn);

        data.ServicePoints = accessor.SelectServicePoints();

        data.Organizations = accessor.SelectOrganizations();

        data.Printers = accessor.SelectPrinters();

        data.Checks = accessor.SelectChecks(from, to);

        data.CheckPayTypes = accessor.SelectCheckPayTypes();

        var operations = accessor.SelectOperations(from, to, useIdAsNn);

        // The full list is stored first. When ignoreInternal is set it is replaced by the filtered
        // list below.
        data.Operations = operations;
        if (ignoreInternal)
        {
          // Operations with `ServicePointId` 0 are kept, along with those whose service point is
          // not internal. Operations at internal service points are removed.
          var sp = data.ServicePoints.Where(a => !a.IsInternal).ToDictionary(a => a.Id, a => a.Id);
          operations = operations.Where(a => a.ServicePointId == 0 || sp.ContainsKey(a.ServicePointId)).ToList();
          data.Operations = operations;
        }

        if (grouped)
        {
          var groupedOperations = GetGroupedOperations(operations);

          string message;
          // Grouping must preserve every category and stock-type total. Otherwise the export fails
          // with an exception that carries both the data and the grouped operations, with the
          // mismatches listed in `message`.
          if (!AreSame(operations, groupedOperations, out message))
          {
            throw new ExportException(Resources.ExportAccessor_ErrorGroupingData, data, groupedOperations, message);
          }

          data.Operations = groupedOperations;
        }

        return data;
      }
    }

    /// <summary>
    /// Compares the five entry lists of the two operation sets kind by kind. It returns false if
    /// any total differs, and `message` collects one line per mismatch.
    /// </summary>
    public static bool AreSame(List<Operation> list, List<Operation> grouped, out string message)
    {
      bool ret = true;
      //старые данные
      List<Operation.Entry> oldIncomes = list.SelectMany(a => a.Income).ToList(),
        oldOutcomes = list.SelectMany(a => a.Outcome).ToList(),
        oldSells = list.SelectMany(a => a.Sell).ToList(),
        oldPays = list.SelectMany(a => a.Pay).ToList(),
        oldReturns = list.SelectMany(a => a.Return).ToList();

      //новые данные
      List<Operation.Entry> newIncome = grouped.SelectMany(a => a.Income).ToList(),
        newOutcome = grouped.SelectMany(a => a.Outcome).ToList(),
        newSell = grouped.SelectMany(a => a.Sell).ToList(),
        newPay = grouped.SelectMany(a => a.Pay).ToList(),
        newReturn = grouped.SelectMany(a => a.Return).ToList();

      var sb = new StringBuilder();

      // `&=` is applied so that every list is compared and its mismatches written, even after an
      // earlier one fails.
      ret &= Compare(oldIncomes, newIncome, sb);
      ret &= Compare(oldOutcomes, newOutcome, sb);
      ret &= Compare(oldSells, newSell, sb);
      ret &= Compare(oldPays, newPay, sb);
      ret &= Compare(oldReturns, newReturn, sb);

      message = sb.ToString();
      return ret;
    }

    /// <summary>
    /// Checks, for each category and stock-type pair present in `expected`, that both lists sum to
    /// the same amount. Pairs that appear only in `actual` are not checked. A mismatch is written
    /// once for each expected entry with that pair.
    /// </summary>
    private static bool Compare(List<Operation.Entry> expected, List<Operation.Entry> actual, StringBuilder sb)
    {
      bool ret = true;

      foreach (var entry in expected)
      {
        var expectedSum = GetSum(expected, entry.CategoryId, entry.StockType);
        var actualSum = GetSum(actual, entry.CategoryId, entry.StockType);
        if (expectedSum != actualSum)
        {
          sb.AppendFormat("{0}, {1}: {2} != {3}\r\n", entry.CategoryId, entry.StockType, expectedSum, actualSum);
          ret = false;
        }
      }

      return ret;
    }

    private static decimal GetSum(List<Operation.Entry> list, int categoryId, StockName name)
    {
      return list
        .Where(a => a.CategoryId == categoryId && a.StockType == name)
        .Sum(a => a.Amount);
    }

    #endregion

    #region Class: Check

    /// <summary>
    /// Row type for the check table, read by `SelectChecks` and projected into the export check
    /// type.
    /// </summary>
    public class Check
    {
      public Check()
      {
      }

      public int CheckId;
      public int KkmId;
      public DateTime Data;

      public int Nomer { get; set; }

      public int Smena { get; set; }

      public int Cassa { get; set; }

      public string Card { get; set; }

      public string TextError { get; set; }

      public int Status { get; set; }

      public int TypeOper { get; set; }

      public int Error { get; set; }
    }

    #endregion

    #region Class: CheckDetail

    /// <summary>
    /// Maps the `CheckId` column onto the nested `Check.CheckId`, which the join in `SelectChecks`
    /// uses.
    /// </summary>
    [MapField("CheckId", "Check.CheckId")]
    public class CheckDetail
    {
      public int Id;

      [Association(ThisKey = "Check.CheckId", OtherKey = "CheckId", CanBeNull = true)]
      public Check Check;

      public string CardCode { get; set; }

      public string Name { get; set; }

      public decimal Price { get; set; }
    }

    #endregion

    public List<Belvinix.Common.Export.SkiExportData.Check> SelectChecks(DateTime from, DateTime to)
    {
      return this.Exec(SelectChecks, from, to);
    }

    /// <summary>
    /// Loads checks in the half-open window, along with their details and payments. It then
    /// attaches the details and payments to each check by `CheckId` through BLToolkit result-set
    /// relations, filling the `Details` and `Pays` members.
    /// </summary>
    public List<Belvinix.Common.Export.SkiExportData.Check> SelectChecks(DbManager db, DateTime from, DateTime to)
    {
      var checks = db.GetTable<Check>()
        .Where(_ => _.Data >= from && _.Data < to);

      // The join keeps only details whose check lies inside the window.
      var checkDetails = db.GetTable<CheckDetail>()
        .Join(
        checks,
        d => d.Check.CheckId,
        check => check.CheckId,
        (d, check) => new Belvinix.Common.Export.SkiExportData.CheckDetail
        {
          CheckDetailId = d.Id,
          CheckId = d.Check.CheckId,
          Code = d.CardCode,
          Text = d.Name,
          Price = d.Price
        });

      var data = checks
        .Select(_ => new Belvinix.Common.Export.SkiExportData.Check
                       {
                         CheckId = _.CheckId,
                         Code = _.Card,
                         ErrorText = _.TextError,
                         Number = _.Nomer,
                         PosNumber = _.Cassa,
                         Status = _.Status,
                         PosShift = _.Smena,
                         TypeCode = _.TypeOper,
                         Time = _.Data,
                         ErrorCode = _.Error
                       })
        .ToList();

      var details = checkDetails.ToList();
      // Payments are likewise restricted to checks in the window.
      var pays = db.GetTable<Belvinix.Common.Export.SkiExportData.CheckPay>()
        .Join(checks, pay => pay.CheckId, check => check.CheckId, (pay, check) => pay).ToList();

      var ms1 = new MapResultSet(typeof(Belvinix.Common.Export.SkiExportData.Check), data);
      var ms2 = new MapResultSet(typeof(Belvinix.Common.Export.SkiExportData.CheckDetail), details);
      var ms3 = new MapResultSet(typeof(Belvinix.Common.Export.SkiExportData.CheckPay), pays);
      ms1.AddRelation(ms2, "CheckId", "CheckId", "Details");
      ms1.AddRelation(ms3, "CheckId", "CheckId", "Pays");
      // Fills the relation members of the objects in `data` in place, so the list returned already
      // holds its details and payments.
      db.MappingSchema.MapResultSets(ms1, ms2, ms3);
      return data;
    }

    public List<CheckPayType> SelectCheckPayTypes()
    {
      return this.Exec(SelectCheckPayTypes);
    }

    /// <summary>
    /// Reads every pay type without filtering.
    /// </summary>
    private List<CheckPayType> SelectCheckPayTypes(DbManager db)
    {
      return db.GetTable<CheckPayType>().ToList();
    }
  }

  #endregion
}
