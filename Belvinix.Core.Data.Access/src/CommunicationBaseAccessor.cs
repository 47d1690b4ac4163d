/*
 * Loads and saves the hardware tree of computers, communication ports, controllers and readers.
 * SelectAll reads each table and links the result sets into parent and child collections. It also
 * returns a flat list of every node, which SelectAll<T> and SelectAllPlain build on. Update and
 * Delete walk a node and the items it enumerates through GlobalIdQuery. Methods that get a
 * DbManager from GetDbManager dispose it afterwards only when DisposeDbManager is set.
 */
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.QueryObjects;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Hardware;
using NLog;

namespace Belvinix.Core.Data.Access
{
  /// <summary>
  /// Доступ к объектам <see cref="CommunicationBase"/> в хранилище данных.
  /// </summary>
  [ExtendedSchema, ObjectBinding(Namespace = "ServicePoint")]
  public abstract class CommunicationBaseAccessor : DataAccessor
  {
    public static CommunicationBaseAccessor CreateInstance()
    {
      return CreateInstance<CommunicationBaseAccessor>();
    }

    public static CommunicationBaseAccessor CreateInstance(DbManager db)
    {
      return CreateInstance<CommunicationBaseAccessor>(db);
    }

    /// <summary>
    /// Выборка объектов ТОЛЬКО указанного типа.
    /// В main "упаковка" иерархии в list производится самостоятельно. т.к. в parent фильтр по идентификаторам плоский
    /// </summary>
    public List<T> SelectAll<T>() where T : CommunicationBase
    {
      var res = new List<CommunicationBase>();
      // The returned computer list only signals success; the items come from the flat list,
      // filtered by runtime type. For example, SelectAll<Reader>() yields only readers. A null
      // result gives an empty list.
      return SelectAll(out res) == null || res == null ? new List<T>() : res.Where(a => a is T).Select(a => (T) a).ToList();
    }

    public virtual List<Computer> SelectAll(out List<CommunicationBase> plain)
    {
      var db = GetDbManager();
      try
      {
        var da = new SqlQuery(db);
        var computers = da.SelectAll<Computer>();
        var ports = da.SelectAll<CommunicationPort>();
        var controllers = da.SelectAll<Controller>();
        var readers = da.SelectAll<Reader>();

        var hards = new List<CommunicationBase>();
        // plain is assigned before the null check, so the out parameter is set on both returns,
        // empty when no computers were read.
        plain = hards;

        if (computers == null)
          return null;

        var ms = new[]
        {
          new MapResultSet(typeof (Computer), computers),
          new MapResultSet(typeof (CommunicationPort), ports),
          new MapResultSet(typeof (Controller), controllers),
          new MapResultSet(typeof (Reader), readers)
        };

        // Each link is declared in both directions. A computer gets its Ports list and each port
        // its Computer, matched on ComputerId. Ports and controllers are linked the same way, and
        // so are controllers and readers.
        ms[0].AddRelation(ms[1], "ComputerId", "ComputerId", "Ports");
        ms[1].AddRelation(ms[0], "ComputerId", "ComputerId", "Computer");
        ms[1].AddRelation(ms[2], "CommunicationPortId", "CommunicationPortId", "Controllers");
        ms[2].AddRelation(ms[1], "CommunicationPortId", "CommunicationPortId", "Port");
        ms[2].AddRelation(ms[3], "ControllerId", "ControllerId", "Readers");
        ms[3].AddRelation(ms[2], "ControllerId", "ControllerId", "Controller");

        db.MappingSchema.MapResultSets(ms);

        // The flat list holds computers first, then ports, controllers and readers, in the order
        // the tables were read.
        computers.ForEach(hards.Add);
        ports.ForEach(hards.Add);
        controllers.ForEach(hards.Add);
        readers.ForEach(hards.Add);
        return computers;
      }
      finally
      {
        if (DisposeDbManager)
          db.Dispose();
      }
    }

    public virtual List<CommunicationBase> SelectAllPlain()
    {
      List<CommunicationBase> plain;
      SelectAll(out plain);
      return plain;
    }

    /// <summary>
    /// Рекурсивно обновляется объект и его подчиненные.
    /// </summary>
    public virtual int Update(CommunicationBase obj)
    {
      // A clean root returns 0 without opening a connection.
      if (!obj.IsDirty)
      {
        return 0;
      }

      var db = GetDbManager();
      try
      {
        return Update(new GlobalIdQuery(db), obj);
      }
      finally
      {
        if (DisposeDbManager)
          db.Dispose();
      }
    }

    /// <summary>
    /// Рекурсивно обновляется объект и его подчиненные. Объекты с isDirty == false пропускаются.
    /// </summary>
    private int Update(GlobalIdQuery da, CommunicationBase obj)
    {
      if (!obj.IsDirty)
      {
        return 0;
      }

      // An Id above zero means the row exists and is updated; zero or less means it is inserted.
      // Only the root's result is returned, and the children's results are discarded.
      var result = obj.Id > 0
        ? da.Update(obj)
        : da.Insert(obj);

      // Children are saved after their parent, and each one that is not dirty is skipped by the
      // check above.
      foreach (var item in obj)
      {
        var hard = item as CommunicationBase;
        Update(da, hard);
      }

      return result;
    }

    /// <summary>
    /// Рекурсивно добавляется объект и его подчиненные.
    /// </summary>
    public int Insert(CommunicationBase hard)
    {
      return this.Exec(db => new GlobalIdQuery().Insert(db, hard));
    }

    /// <summary>
    /// Рекурсивно удаляется объект и его подчиненные.
    /// </summary>
    /// <param name="hard">Удаляемый объект.</param>
    /// <returns>Количество удаленных объектов.</returns>
    public virtual int Delete(CommunicationBase hard)
    {
      var db = GetDbManager();
      try
      {
        var da = new GlobalIdQuery(db);
        // SuperAccountTimeStop rows that name this reader as FromReaderId or ToReaderId keep their
        // rows but have that column set to null. This happens before the reader is deleted.
        if (hard is Reader)
        {
          db.GetTable<SuperAccountTimeStop>().Where(_ => _.FromReaderId == hard.Id)
            .Set(_ => _.FromReaderId, () => default(int?))
            .Update();
          db.GetTable<SuperAccountTimeStop>().Where(_ => _.ToReaderId == hard.Id)
            .Set(_ => _.ToReaderId, () => default(int?))
            .Update();
        }
        return Delete(da, hard);
      }
      finally
      {
        if (DisposeDbManager)
          db.Dispose();
      }
    }


    /// <summary>
    /// Deletes depth first, so a controller's readers go before the controller. Only the count for
    /// obj itself is returned; the children's counts are not added.
    /// </summary>
    private static int Delete(GlobalIdQuery da, CommunicationBase obj)
    {
      foreach (var item in obj)
      {
        var hard = item as CommunicationBase;
        Delete(da, hard);
      }

      var res = da.Delete(obj);
      return res;
    }
  }
  
}
