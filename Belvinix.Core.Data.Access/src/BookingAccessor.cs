/*
 * Saves and loads bookings together with their spans and span tags through BLToolkit's DbManager,
 * and answers time-window questions over those spans. Insert and Update go through
 * InternalTransaction. Each writes the booking row first, then lets ProcessBookingSpans write span
 * and tag changes, and calls AcceptChanges last, because the span pass reads the change tracking
 * of the Spans list. Loading runs one query per level and stitches the lists together with
 * RelationsHelper.MapResultSets, while GetTarget fills each booking's Target through the accessor
 * registered for its TargetType. GetBookingsQuery holds the shared filter by target type, owner
 * and category used by SelectAll and GetBookedQuery, and the overloads without a DbManager
 * parameter hand their arguments to the DbManager versions through Exec.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Accounting;
using BLToolkit.Data;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Access.QueryObjects;
using BLToolkit.Reflection;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Common.Misc.DataAccess.Base;

namespace Belvinix.Core.Data.Access
{
  [TableName("Booking")]
  public abstract partial class BookingAccessor : StockDataAccessNew<Booking, BookingAccessor>
  {

    #region Db overrides

    public override int Insert(DbManager db, Booking newObj)
    {
      // The booking row and its span changes are written inside one InternalTransaction call, the
      // same wrapper Update uses.
      return this.InternalTransaction(db, delegate
      {
        try
        {
          // IsAcceptChanges stays false while the rows are written; the catch block below sets it
          // back to true before rethrowing the exception unchanged.
          newObj.IsAcceptChanges = false;
          int result = new AutoIncrQuery<Booking>().Insert(db, newObj);
          // The booking row is inserted before the spans, and AcceptChanges runs only after them,
          // so NewItems, DelItems and IsDirty on Spans are still populated when
          // ProcessBookingSpans reads them.
          ProcessBookingSpans(db, newObj);
          newObj.AcceptChanges();
          return result;
        }
        catch
        {
          newObj.IsAcceptChanges = true;
          throw;
        }
      });
    }

    /// <summary>
    /// Inserts only the tags listed in NewItems of the span's Tags list; removed or edited tags are
    /// not written here. Each item is cast to BookingSpanTag, so an item of another type throws
    /// InvalidCastException.
    /// </summary>
    private static void ProcessTags(DbManager db, BookingSpan newObj)
    {
      foreach (var item in newObj.Tags.NewItems)
      {
        db.Insert((BookingSpanTag)item);
      }
    }

    public override int Update(DbManager db, Booking obj)
    {
      return this.InternalTransaction(db, () => this.UpdateInternal(db, obj));
    }

    /// <summary>
    /// Same order as Insert: booking row, then spans and tags, then AcceptChanges. Unlike Insert,
    /// it leaves IsAcceptChanges untouched.
    /// </summary>
    private int UpdateInternal(DbManager db, Booking obj)
    {
      int result = base.Update(db, obj);
      ProcessBookingSpans(db, obj);
      obj.AcceptChanges();
      return result;
    }

    /// <summary>
    /// Выборка объекта отроки данных по первичному ключу
    /// </summary>
    /// <param name="id">Первичный ключ объекта</param>
    /// <returns>Объект отроки данных</returns>
    public override Booking SelectByKey(DbManager db, int id)
    {
      Booking result = base.SelectByKey(db, id);
      // When no row has the key, null is returned without loading children.
      if (result != null)
      {
        this.Upload(db, result);
      }
      return result;
    }
    
    /// <summary>
    /// Loads one booking's children with two queries keyed by its id: spans whose Booking is it,
    /// and tags whose span belongs to it. MapResultSets then attaches the spans to the booking and
    /// the tags to the spans. The booking is wrapped in a one-element list because MapResultSets
    /// works on lists. Unlike SelectAll, Tag rows are not loaded here.
    /// </summary>
    private void Upload(DbManager db, Booking res)
    {
      int bid = res.Id;

      var spans = (from b in db.GetTable<BookingSpan>()
                   where b.Booking.Id == bid
                   select b).ToList();
      var tags = (from @_ in db.GetTable<BookingSpanTag>()
                  where @_.BookingSpan.Booking.Id == bid
                  select @_).ToList();
      GetTarget(db, res);
      List<Booking> l0 = new List<Booking> { res };
      RelationsHelper.MapResultSets(db.MappingSchema, typeof (Booking), l0, typeof (BookingSpan), spans,
        typeof (BookingSpanTag), tags);
    }

    /// <summary>
    /// Выборка всех объектов текущего типа из БД
    /// </summary>
    /// <returns>Список объектов</returns>
    public override List<Booking> SelectAll(DbManager db)
    {
      // An empty targets array is passed, so bookings of every target type are returned.
      return this.SelectAll(db, null, new StockName[0]);
    }

    /// <summary>
    /// q stays an IQueryable. It is executed once for the booking list and then reused as a
    /// subquery in the span join, so the booking filter runs again in the database for the span
    /// query. All Tag rows are passed as a fourth result set so each BookingSpanTag can be linked
    /// to its Tag.
    /// </summary>
    public List<Booking> SelectAll(DbManager db, SuperAccount owner, params StockName[] targets)
    {
      List<Booking> bookings;
      var q = GetBookingsQuery(db, targets, owner);

      bookings = q.ToList();

      // With no bookings, the span, tag and Tag queries are skipped and an empty list is returned.
      if (bookings.Count > 0)
      {
        var spans = (from s in db.GetTable<BookingSpan>()
                     join b in q on s.Booking.Id equals b.Id
                     select s).ToList();
        // Issues one key lookup per booking through the accessor for that booking's target type.
        bookings.ForEach(r => GetTarget(db, r));


        var tags = (from tag in db.GetTable<BookingSpanTag>()
                    join b in spans on tag.BookingSpan.Id equals b.Id
                    select tag).ToList();

        var allTags = TagAccessor.CreateInstance().SelectAll(db);
        RelationsHelper.MapResultSets(db.MappingSchema, typeof(Booking), bookings,
          typeof(BookingSpan), spans, typeof(BookingSpanTag), tags, typeof(Tag), allTags);
      }
      return bookings;
    }

    


    /// <summary>
    /// A null or empty targets array applies no type filter. An owner or a category adds an inner
    /// join to active AccountStock rows on TargetId, which drops bookings whose target has no
    /// matching active stock row. For example, an owner with Id 5 and c null give ownerId 5 and
    /// categoryId 0, which keeps bookings on active stocks owned by 5 in any category.
    /// </summary>
    private IQueryable<Booking> GetBookingsQuery(DbManager db, StockName[] targets, Stock owner, Category c = null)
    {
      var bookings = from _ in db.GetTable<Booking>() select _;
      if (targets != null && targets.Length > 0)
      {
        bookings = bookings.Where(_ => targets.Contains(_.TargetType));
      }
      if (owner != null || c != null)
      {
        // 0 works as "no filter" in the join predicate, so an owner or category whose Id is 0
        // narrows nothing.
        var ownerId = owner != null ? owner.Id : 0;
        var categoryId = c != null ? c.Id : 0;
        bookings = from a in bookings
                   join s in db.GetTable<AccountStock>()
                     .Where(_ =>
                       (ownerId == 0 || _.Owner.Id == ownerId) &&
                       (categoryId == 0 || _.StockCategory.Id == categoryId) &&
                       _.IsActive)
                     on a.TargetId equals s.Id
                   select a;
      }
      return bookings;
    }

    #endregion

    #region TAM API


    /// <summary>
    /// Выборка всех объектов по филтрам
    /// </summary>
    /// <returns>Список объектов записи с расписанием</returns>
    public List<Booking> SelectAll(params StockName[] targets)
    {
      // The cast on null picks the SelectAll(DbManager, SuperAccount, StockName[]) overload for
      // the method group passed to Exec.
      return this.Exec(this.SelectAll, (SuperAccount)null, targets);
    }

    public List<Booking> SelectAll(SuperAccount sa, params StockName[] targets)
    {
      return this.Exec(this.SelectAll, sa, targets);
    }

    private readonly Expression<Func<BookingSpan, DateTime, DateTime, bool>> crossPredicate = (span, atTime, toTime) => span.From < toTime && (span.To ?? TimePattern.Endless.EndlessDate) > atTime;

    /// <summary>
    /// If MapDictionary has no accessor for the target type, Target is left as it was. The loaded
    /// object is cast to Stock, which throws if it is another type.
    /// </summary>
    private static void GetTarget(DbManager db, Booking booking)
    {
      ISimpleDataAccess tAccessor = MapDictionary.GetAccessorFor(booking.TargetType);
      if (tAccessor != null)
        booking.Target = (Stock)tAccessor.SimpleSelectByKey(db, booking.TargetId);
    }

    /// <summary>
    /// Runs three passes in order. Dirty spans that already have an Id are updated and get their
    /// new tags. Spans in DelItems are deleted. Spans in NewItems are inserted with their tags. The
    /// Id != 0 check keeps spans that have not been inserted yet out of the update pass.
    /// </summary>
    private void ProcessBookingSpans(DbManager db, Booking booking)
    {
      AutoIncrQuery<BookingSpan> spanUpd = new AutoIncrQuery<BookingSpan>();
      foreach (BookingSpan item in booking.Spans.Where(s => s.IsDirty && s.Id != 0))
      {
        spanUpd.Update(db, item);
        ProcessTags(db, item);
      }

      foreach (BookingSpan item in booking.Spans.DelItems)
      {
        spanUpd.Delete(db, item);
      }

      foreach (BookingSpan item in booking.Spans.NewItems)
      {
        spanUpd.Insert(db, item);
        ProcessTags(db, item);
      }
    }

    /// <summary>
    /// Выбирает брони, пересекающиеся с указанным интервалом 
    /// </summary>
    public List<BookingSpan> GetSpans(DbManager db, DateTime from, DateTime to)
    {
      // The overlap test is inclusive at both ends, and an open To counts as EndlessDate. A span
      // from 8:00 to 10:00 is included for from = 10:00 because 10:00 >= 10:00.
      var spans = (from s in db.GetTable<BookingSpan>()
                   where s.From <= to && (s.To ?? TimePattern.Endless.EndlessDate) >= @from
                   select s).ToList();
      var bookings = db.GetTable<Booking>().ToList();//查询了所有booking
      foreach (var span in spans)
      {
        // If no booking in the list has the span's id, span.Booking becomes null.
        span.Booking = bookings.FirstOrDefault(a => a.Id == span.Booking.Id);//在上卖弄的list中查找，而不去数据库查询
      }
      return spans.ToList();
    }

    public List<BookingSpan> GetSpans(DateTime from, DateTime to)
    {
      return this.Exec(this.GetSpans, from, to);
    }

    public List<BookingSpan> GetSpans(DbManager db, Stock target, DateTime from, DateTime to)
    {
      // Targets that are not TypableStockBase use default(StockName). A span matches if its
      // booking points at this exact target id, or if the booking is owner-scoped (OwnerBooking or
      // OwnerCategoryBooking) on the same stock type.
      var type = target is TypableStockBase ? (target as TypableStockBase).StockType : default(StockName);
      return (from s in db.GetTable<BookingSpan>()
              where s.From <= to &&
                    (s.To ?? TimePattern.Endless.EndlessDate) >= @from &&
                    (s.Booking.TargetId == target.Id ||
                     s.Booking.TargetType == type && 
                      (s.Booking.Scope == BookingScope.OwnerCategoryBooking || 
                       s.Booking.Scope == BookingScope.OwnerBooking))
              select s).ToList();

    }

    public List<BookingSpan> GetSpans(Stock target, DateTime from, DateTime to)
    {
      return this.Exec(this.GetSpans, target, from, to);
    }

    public int GetBookedCount(DbManager db, DateTime atTime, SuperAccount owner, Category c, params StockName[] targets)
    {
      // Counts the bookings from GetBookedQuery with booked set to true after fetching them as a
      // list, so the counting happens in memory.
      return GetBookedQuery(db, atTime, owner, true, c, targets).ToList().Count;
    }
    /// <summary>
    ///       Получить запросы брони
    /// </summary>
    /// <param name="db"></param>
    /// <param name="atTime">Дата, на которую идет бронирование</param>
    /// <param name="owner">Сот-компания, чьи клиентские ресурсы всас</param>
    /// <param name="booked">Флаг, что ищем клиентов, у которых всас есть такой ресурс с позаказным бронированием (True) или без (False). Выполнять проверку IsFree после следующий вызова </param>
    /// <param name="c">Необязательный параметр с категорией, для которых заказывать</param>
    /// <param name="targets">Типы конкретных ресурса</param>
    public IQueryable<Booking> GetBookedQuery(DbManager db, DateTime atTime, SuperAccount owner, bool booked, Category c, params StockName[] targets)
    {
      var bookings = GetBookingsQuery(db, targets, owner, c);

      // The left join keeps bookings without spans; those rows carry a null Span.
      var qq =
        from _ in bookings
        join sp in db.GetTable<BookingSpan>()
        on _.Id equals sp.Booking.Id
        into lj
        from spn in lj.DefaultIfEmpty()
        select new { Booking = _, Span = spn };
      if (booked)
      {
        // A booking counts as booked when one of its spans covers atTime, with both ends included
        // and an open To treated as covering. For example, a span from 9:00 to 10:00 with atTime
        // 10:00 gives 9:00 <= 10:00 and 10:00 >= 10:00, so it counts.
        bookings =
          (from _ in qq
           where _.Span != null && _.Span.From <= atTime && (_.Span.To == null || _.Span.To >= atTime)
           select _.Booking).Distinct();
      }
      else
      {
        //Брони, которых нет, и брони свободные на в заданном интервале этот
        bookings =
          (from _ in qq
          where _.Span == null || !(_.Span.From < atTime && (_.Span.To == null || _.Span.To > atTime))
           select _.Booking).Distinct();
      }

      return bookings;
    }

    public int GetBookedCount(DateTime atTime, SuperAccount owner, Category c, params StockName[] targets)
    {
      return this.Exec(this.GetBookedCount, atTime, owner, c, targets);
    }

    /// <summary>
    /// Counts ResourceStockBase rows rather than bookings. A row counts when the owner owns it, its
    /// StockType is in targets, its PreBookedTill is later than atTime and, if a category is given,
    /// it is in that category. owner must be non-null, and an empty targets array yields 0.
    /// </summary>
    public int GetBlockedCount(DbManager db, DateTime atTime, SuperAccount owner, Category c,  params StockName[] targets)
    {
      int categoryId = c != null ? c.Id : 0;

      var blockedGroups =
        (from r in db.GetTable<ResourceStockBase>()
         where r.Owner.Id == owner.Id &&
               targets.Contains(r.StockType) &&
               r.PreBookedTill > atTime &&
               (categoryId == 0 ||
                r.StockCategory.Id == categoryId)
         select r).Count();

      return blockedGroups;
    }

    public int GetBlockedCount(DateTime atTime, SuperAccount owner, Category c,  params StockName[] targets)
    {
      return this.Exec(this.GetBlockedCount, atTime, owner, c, targets);
    }

    /// <summary>
    /// Первый свободный ресурс, начинающийся со времени atTime и остающийся свободным до toTime
    /// </summary>
    /// <param name="owner">Владелец</param>
    public ResourceStockBase GetFirstFree(Resource target, DateTime atTime, DateTime toTime, SuperAccount owner, int? number, params StockName[] targets)
    {
      return this.Exec(this.GetFirstFree, target, atTime, toTime, owner, number, targets);
    }

    #endregion

    public List<BookingSpan> SelectSpansForClient(DbManager db, SuperAccount client, Resource category, DateTime? from, DateTime? to, params StockName[] targets)
    {
      IQueryable<BookingSpan> spans = db.GetTable<BookingSpan>();

      // A null category is replaced by a new Resource instance and its Id is used; the category
      // filter is skipped only when that Id is 0.
      int categoryId = (category ?? Stock.CreateInstance<Resource>()).Id;

      // The date window applies only when both from and to are given; otherwise spans at any time
      // are included.
      if (from != null && to != null)
      {
        spans = spans.Where(_ => _.From <= to && (_.To ?? TimePattern.Endless.EndlessDate) >= from);
      }
      var q = spans.Where(_ => _.ClientAccountStock.Owner.Id == client.Id);
      if (targets != null && targets.Length > 0)
      {
        q = q.Where(_ => targets.Contains(_.ClientAccountStock.StockType));
      }
      if (categoryId != 0)
      {
        q = q.Where(_ => _.ClientAccountStock.StockCategory.Id == categoryId);
      }
      // q runs twice: once for the spans and once for their distinct bookings. MapResultSets then
      // links the two lists.
      var spanList = q.ToList();
      var bookings = q.Select(_ => _.Booking).Distinct().ToList();
      RelationsHelper.MapResultSets(
        db.MappingSchema,
        typeof(Booking),
        bookings,
        typeof(BookingSpan),
        spanList
        );
      return spanList;

    }

    public List<BookingSpan> SelectSpansForClient(SuperAccount client, Resource category, DateTime? from, DateTime? to, 
      params StockName[] targets)
    {
      return this.Exec(this.SelectSpansForClient, client, category, from, to, targets);
    }

    public Booking SelectByTarget(DbManager db, ResourceStockBase rc)
    {
      // Matches on both TargetId and TargetType. The query has no ordering, so with several
      // matches the database decides which one comes first. Upload then fills in spans, tags and
      // Target.
      var b = (from _ in db.GetTable<Booking>()
               where _.TargetId == rc.Id && _.TargetType == rc.StockType
               select _).FirstOrDefault();
      if (b != null)
        Upload(db, b);
      return b;
    }

    public Booking SelectByTarget(ResourceStockBase rc)
    {
      return this.Exec(this.SelectByTarget, rc);
    }

    public List<BookingSpan> GetBookingHistory(ResourceStockBase clientResource)
    {
      return this.Exec(this.GetBookingHistory, clientResource);
    }

    public List<BookingSpan> GetBookingHistory(DbManager db, ResourceStockBase clientResource)
    {
      // Takes every span for the client stock with no time filter. bList is not made distinct, so
      // a booking appears once for each of its spans.
      var q = from b in db.GetTable<BookingSpan>()
        where b.ClientAccountStock.Id == clientResource.Id
        select b;
      var list = q.ToList();
      var bList = q.Select(r => r.Booking).ToList();
      RelationsHelper.MapResultSets(
        db.MappingSchema,
        typeof(Booking),
        bList,
        typeof(BookingSpan),
        list
        );
      return list;
    }

    public BookingSpan SelectSpanForLocker(DbManager db, string name, DateTime end)
    {
      // Truncates end to the start of its hour and searches that one-hour window. For example,
      // 14:37:12 becomes 14:00:00 to 15:00:00.
      var start = new DateTime(end.Year, end.Month, end.Day, end.Hour, 0, 0);
      var endTo = start.AddHours(1);

      return this.SelectSpanForLocker(db, name, start, endTo);
    }

    public BookingSpan SelectSpanForLocker(string name, DateTime end)
    {
      return Exec(this.SelectSpanForLocker, name, end);
    }

    /// <summary>
    /// Finds spans overlapping the window (inclusive at both ends) whose booking targets a
    /// Locker-typed locker with this name, and returns the top one after sorting along with its
    /// booking.
    /// </summary>
    public BookingSpan SelectSpanForLocker(DbManager db, string name, DateTime endFrom, DateTime endTo)
    {
      var spans = from span in db.GetTable<BookingSpan>()
                  where span.From <= endTo && (span.To ?? TimePattern.Endless.EndlessDate) >= endFrom
                  select span;

      var lockers = from locker in db.GetTable<Locker>()
                    where locker.StockType == StockName.Locker && locker.Name == name
                    select locker;

      var query = from span in spans
                  join a in lockers on span.Booking.TargetId equals a.Id
                  orderby span.To descending//Выбирем брони заканчивающиеся позже остальных
                  orderby span.Id descending//Выбираем брони созданные позже остальных
                  select new { Span = span, Booking = span.Booking };

      var res = query.FirstOrDefault();
      if (res == null)
        return null;

      var bookingSpan = res.Span;
      var booking = res.Booking;


      //что бы потом при сохранении не было ошибки о дублировании
      booking.Spans.Add(bookingSpan);//в EditableList нету NewItem. Многие EditableList используються без 
      //обратной загрузки и если добавлять в EditableList при апдейте объекта, в таблице добавляются дубликаты элементов.
      //Поэтому спан из итема мы руками в список и добавляем. В запросе пусть будет non-tracking
      booking.AcceptChanges();//если не вызвать апдейт бронирования, в базе будет дубликат, когда метод
      //лок менеджера вызовет бронирование. 
      return bookingSpan;
    }

    public BookingSpan SelectSpanForLocker(string name, DateTime endFrom, DateTime endTo)
    {
      return Exec(this.SelectSpanForLocker, name, endFrom, endTo);
    }

    public bool IsFree(DbManager db, BookingSpan excludeSpan, DateTime atTime, DateTime toTime)
    {
      // Strict overlap, so touching intervals do not clash. An existing span from 10:00 to 12:00
      // and a window from 12:00 to 13:00 give 10:00 < 13:00 but 12:00 > 12:00 is false, so that
      // span is not in range.
      var range = db.GetTable<BookingSpan>().Where(span => span.From < toTime && (span.To ?? TimePattern.Endless.EndlessDate) > atTime);//бронирования на данном отрезке

      //excludeSpan.Booking.Id == span.Booking.Id потому что SetFree вызывает SetFreeInternal, которая вызывает SelectSpanForLocker
      //в EditableArrayList свойство Parent  отсутствует гарантируем что бронирование попадающее в диапазон во время искаения свободных
      //это бронирование экземпляра будет Exclude из рассмотрения, так как добавлено и дубликата не будет
      return range.Where(span => span.Id != excludeSpan.Id && span.Booking.Id == excludeSpan.Booking.Id).FirstOrDefault() == null;
    }

    public bool IsFree(BookingSpan excludeSpan, DateTime atTime, DateTime toTime)
    {
      return this.Exec(this.IsFree, excludeSpan, atTime, toTime);
    }




    public List<SuperAccountTimeStop> GetSpans(int superAccountId, DateTime from, DateTime to, StockName targetType, int? categoryId)
    {
      return this.Exec(this.GetSpans, superAccountId, from, to, targetType, categoryId);
    }
    /// <summary>
    /// Returns the account's time stops that overlap the window, inclusive at both ends. A null
    /// categoryId keeps every stop of the account. Otherwise a stop matches on the same category,
    /// or on the target type when it is owner-scoped.
    /// </summary>
    public List<SuperAccountTimeStop> GetSpans(DbManager db, int superAccountId, DateTime from, DateTime to, StockName targetType, int? categoryId)
    {
      return (from s in db.GetTable<SuperAccountTimeStop>()
              where s.SuperAccountId == superAccountId &&
                    s.From <= to && 
                    (s.To ?? TimePattern.Endless.EndlessDate) >= @from &&
                    (categoryId == null || s.CategoryId == categoryId ||
                    (s.TargetType == targetType && (s.Scope == BookingScope.OwnerBooking || s.Scope == BookingScope.OwnerCategoryBooking))) 
              select s).ToList();
    }
  }
}
