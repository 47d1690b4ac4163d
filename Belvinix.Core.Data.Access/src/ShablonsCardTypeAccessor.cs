/*
 * Static data access for card templates (ShablonsCardType). It also works out which template
 * applies to an activity, a stock account, a category or each stock of a service point. The plain
 * read, insert, update and delete methods each open their own DbManager. Most lookups come in
 * pairs: one uses a DbManager the caller passes in, and one opens its own. A template's body is
 * not read from the template row; it comes from StorageHelper under the key from
 * ShablonsCardType.GetTemplateName. The lookups return a ShablonCardTypeDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.PlaceBooking;
using BLToolkit.Data;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
    public partial class ShablonsCardTypeAccessor
    {

        static readonly CategoryAccessor _categoryAccessor = CategoryAccessor.CreateInstance();

        /// <summary>
        /// Result of the lookups; each lookup fills only some fields, and the rest keep their
        /// defaults (0 or null).
        /// </summary>
        public class ShablonCardTypeDto
        {
            public int CategoryId;
            public int? ActivityId;
            public int? TemplateId;
            public int ServicePointId;
            public int ServicePointAccountStockId;
            public string TemplateBody;
            public string TemplateName;
        }

		public static List<ShablonsCardType> ReadAll()
		{
			using (var db = new DbManager())
			{
                return db.GetTable<ShablonsCardType>().ToList();
			}
        }

        public static ShablonsCardType Select(int id)
        {
            using (var db = new DbManager())
            {
                return db.GetTable<ShablonsCardType>().FirstOrDefault(_ => _.Id == id);
            }
        }

        public static void Insert(ShablonsCardType shablon)
        {
            using (var db = new DbManager())
            {
                // InsertWithIdentity returns the generated key as an object; it is converted to
                // int through the mapping schema and written back so the caller's template carries
                // its new Id.
                var res = db.InsertWithIdentity(shablon);
                shablon.Id = db.MappingSchema.ConvertToInt32(res);
            }
        }

        public static void Delete(ShablonsCardType shablon)
		{
            using (var db = new DbManager())
			{
                db.Delete(shablon);
                // The stored body is deleted under the GetTemplateName key after the row, on the
                // same DbManager.
                StorageHelper.CreateInstance().Delete(db, shablon.GetTemplateName());
			}
		}

        public static void Update(ShablonsCardType shablon)
		{
            using (var db = new DbManager())
			{
                new SqlQuery<ShablonsCardType>().Update(db, shablon);
			}
		}

        /// <summary>
        /// получение для точки услуг: шаблоны категорий её товаров
        /// </summary>
        public static List<ShablonCardTypeDto> GetForServicePoint(DbManager db, int servicePointId)
        {
            var result = new List<ShablonCardTypeDto>();
            // Each stock of the service point is resolved through its category; the dto is then
            // tagged with the service point and the stock's own Id.
            foreach (var stock in AccountStockAccessor.CreateInstance().SelectForServicePoint(db, servicePointId))
            {
                var dto = GetForCategory(db, stock.StockCategory.Id);
                // CategoryId stays 0 only when GetForCategory found no TimablePayMean for that id,
                // so such stocks add nothing to the list.
                if (dto.CategoryId == 0)
                    continue;
                dto.ServicePointId = servicePointId;
                dto.ServicePointAccountStockId = stock.Id;
                result.Add(dto);
            }
            return result;
        }

        /// <summary>
        /// получение для точки услуг
        /// </summary>
        public static List<ShablonCardTypeDto> GetForServicePoint(int servicePointId)
        {
            using (var db = new DbManager())
            {
                return GetForServicePoint(db, servicePointId);
            }
        }


        public static ShablonCardTypeDto GetForActivity(DbManager db, int activityId, bool isForReserve)
        {
            var result = new ShablonCardTypeDto();


            var activityTable = db.GetTable<Activity>();
            var shablonsTable = db.GetTable<ShablonsCardType>();

            // Picks the Activity column that links to the template, either the reserve template or
            // the online one, so one join covers both cases.
            Expression<Func<Activity, int?>> shablonCardTypeId;
            if (isForReserve)
            {
                shablonCardTypeId = a => a.ReserveTemplateId;
            }
            else
            {
                shablonCardTypeId = a => a.OnlineTempleateId;
            }

            // GroupJoin with DefaultIfEmpty forms a left join, so the activity still yields a row
            // when it has no template and TemplateId is then null; FirstOrDefault gives null for
            // an unknown activity.
            var shablonForActivity = activityTable.Where(_ => _.Id == activityId)
                .GroupJoin(shablonsTable, shablonCardTypeId, t => (int?)t.Id, (a, g) => new { a, g })
                .SelectMany(ag => ag.g.DefaultIfEmpty(), (ag, shab) => new ShablonCardTypeDto
                {
                    ActivityId = ag.a.Id,
                    TemplateId = shab.Id,
                    TemplateName = shab.Name
                })
                .FirstOrDefault();

            // Only TemplateBody reaches the returned dto; the ids and name read by the query are
            // not copied, and with no template the dto keeps all its defaults.
            if (shablonForActivity != null && shablonForActivity.TemplateId != null)
            {
                var templateBodyKey = ShablonsCardType.GetTemplateName(shablonForActivity.TemplateId.Value);
                var templateBody = StorageHelper.GetString(db, templateBodyKey);
                result.TemplateBody = templateBody;
            }
            return result;
        }

        public static ShablonCardTypeDto GetForActivity(int activityId, bool isForReserve)
        {
            using (var db = new DbManager())
            {
                return GetForActivity(db, activityId, isForReserve);
            }
        }

        public static ShablonCardTypeDto GetForStock(DbManager db, int stockId)
        {
            // Returns null for an unknown stock id, while GetForCategory returns an empty dto when
            // nothing is found.
            var account = AccountStockAccessor.CreateInstance().SelectByKey(db, stockId);
            if (account == null)
            {
                return null;
            }
            return GetForCategory(db, account.StockCategory.Id);
        }
	        public static ShablonCardTypeDto GetForCategory(DbManager db, int categoryId)
        {
            var result = new ShablonCardTypeDto();

            // The category id is looked up as a TimablePayMean id, and that pay mean's
            // ExtendedData supplies the template id.
            var res = db.GetTable<TimablePayMean>()
                    .Where(pm => pm.Id == categoryId)
                    .FirstOrDefault();
            if (res != null)
            {
                var templateId = res.ExtendedData.OnlineTemplateId;
                result.TemplateId = templateId;
                result.CategoryId = categoryId;

                // For example, category 5 whose pay mean holds OnlineTemplateId 12 yields
                // TemplateId 12, CategoryId 5 and the body stored under GetTemplateName(12).
                var templateBodyKey = ShablonsCardType.GetTemplateName(templateId);
                var templateBody = StorageHelper.GetString(db, templateBodyKey);
                result.TemplateBody = templateBody;
            }
            return result;
        }
	        public static ShablonCardTypeDto GetForCategory(int categoryId)
        {
            using (var db = new DbManager())
            {
                return GetForCategory(db, categoryId);
            }
        }

    }
}
