/*
 * Stores packet types as categories and, on upload, attaches the check rule each one refers to. A
 * single static RuleAccessor loads the rules using the same DbManager as the packet types.
 */
using System.Collections;
using System.Collections.Generic;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Packets;
using Belvinix.Core.Data.Model.SkiRules;
using BLToolkit.Data;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
  /// <summary>
  /// Доступ к объектам <see cref="PacketType"/> в хранилище данных.
  /// </summary>
  [ExtendedSchema]
  [ObjectBinding(Namespace = "PacketType", Types = new[] {typeof (PacketType)}), CacheSets(MaxCacheInterval = 3600)]
  public abstract class PacketTypeAccessor : CategoryAccessorBase<PacketType, Category, PacketTypeAccessor>
  {
    private static readonly RuleAccessor _ruleAccessor = DataAccessor<SkiRuleDataObject, RuleAccessor>.CreateInstance();

    /* Т.к. CheckRuleStorage.Id дt Category.Id поэтому:  */
    protected override void DoUploadInternal(DbManager db, object obj)
    {
      // Objects that are not a PacketType are ignored. The rule is looked up by the Id already on
      // CheckRuleStorage, and if no rule has that key, the existing value stays.
      var packetType = obj as PacketType;
      if (packetType == null)
        return;

      var skiRuleDataObject = _ruleAccessor.SelectByKey(db, packetType.CheckRuleStorage.Id);
      if (skiRuleDataObject != null)
      {
        packetType.CheckRuleStorage = skiRuleDataObject;
      }
    }

    protected override void DoUploadInternal(DbManager db, IList list, System.Type type)
    {
      // For a list, all rules are read once and MapResultSets links them to the packet types in
      // one pass, rather than one query per item.
      var ruleses = _ruleAccessor.SelectAll(db);
      db.MappingSchema.MapResultSets(typeof (PacketType), list, typeof (SkiRuleDataObject), ruleses);
    }
  }
}
