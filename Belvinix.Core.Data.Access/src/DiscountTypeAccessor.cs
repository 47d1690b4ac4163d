/*
 * Hooks into the category accessor's load steps to attach the ski rule each discount type points
 * to, either by key for one object or by relation mapping for a list.
 */
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Discounts;
using BLToolkit.DataAccess;
using BLToolkit.Data;
using Belvinix.Common.Misc.DataAccess.Base;
using System.Collections;
using System.Collections.Generic;
using Belvinix.Core.Data.Model.SkiRules;

namespace Belvinix.Core.Data.Access
{
	public abstract class DiscountTypeAccessor : CategoryAccessorBase<DiscountType, Model.Accounting.Category, DiscountTypeAccessor>
	{
		/// <summary>
		/// One RuleAccessor is shared by every instance and created when the type is initialised.
		/// </summary>
		private static readonly RuleAccessor _createInstance = RuleAccessor.CreateInstance();

		#region CategoryAccessor

	    protected override void DoUploadInternal(DbManager db, object obj)
	    {
	        // Objects that are not a DiscountType are skipped without error.
	        if (!(obj is DiscountType dt))
	            return;
			// подрузаем скидочное правило связанное с типом скидки
			SkiRuleDataObject sro = _createInstance.SelectByKey(db, dt.CheckRuleStorage.Id);
			// If no rule matches, the existing CheckRuleStorage stays as it was.
			if (sro != null)
				dt.CheckRuleStorage = sro;
		}

      protected override void DoUploadInternal( DbManager db, IList list, System.Type type )
      {
         // Loads every rule once and lets RelationsHelper match them onto the list; the type
         // argument is not used.
         List<SkiRuleDataObject> sroList = _createInstance.SelectAll(db);

			// Маппинг завистимостей
			RelationsHelper.MapResultSets
				(db.MappingSchema, typeof(DiscountType), list, typeof(SkiRuleDataObject), sroList);
      }
	   #endregion
	}
}
