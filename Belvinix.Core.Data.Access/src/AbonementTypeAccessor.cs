/*
 * Loads AbonementType records with extra tag handling and checks whether an abonement type can pay
 * for any bookable activity. Both upload overrides run the base load first and then attach tags
 * through the nested tagged-category accessor. The single-object upload also reloads Tag2 from the
 * tag store. The booking check wraps a cached query that joins activities to tariffs.
 */
using System.Collections;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access;
using BLToolkit.Aspects;
using BLToolkit.Data;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Access.Base;
using System;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.Base;
using System.Linq;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Model.PlaceBooking;

namespace Belvinix.Core.Data.Access
{
    public abstract class AbonementTypeAccessor : ITimableDataAccessorBase<AbonementType, TimablePayMean, AbonementTypeAccessor>
    {
        public class TagedAbonementTypeAccessor : TaggedCategoryAccessorBase<AbonementType, AbonementType, TagedAbonementTypeAccessor>
        {}

        /// <summary>
        /// Static accessors created once and shared by every instance; the upload overrides depend
        /// on them.
        /// </summary>
        private static readonly TagedAbonementTypeAccessor _tca = TagedAbonementTypeAccessor.CreateInstance();
        private static readonly TagAccessor _tagAccessor = TagAccessor.CreateInstance();

        protected override void DoUploadInternal(DbManager db, object obj)
        {
            base.DoUploadInternal(db, obj);
            var at = ((AbonementType)obj);
            _tca.UploadTags(db, at);
            // Uses the stored tag when one is found and otherwise keeps the loaded object; Tag2
            // must already be non-null here.
            at.Tag2 = _tagAccessor.SelectByKey(db, at.Tag2.Id) ?? at.Tag2;
            // Accepting changes keeps the Tag2 swap from counting as an edit, but it is skipped
            // while the object is still being mapped.
            if (!at.IsInMapping)
            {
                at.AcceptChanges();
            }
        }

        protected override void DoUploadInternal(DbManager db, IList list, Type type)
        {
            base.DoUploadInternal(db, list, type);
            // For lists only tags are attached, and Tag2 is not reloaded.
            _tca.UploadTags(db, list);
        }
        
        public virtual bool CheckForBookingPlace(DbManager db, [NotNull] AbonementType abType)
        {
            return CheckForBookingPlaceInternal(db, abType.Id);
        }

        public bool CheckForBookingPlace(AbonementType abType)
        {
            // Exec supplies the DbManager and calls the overload above.
            return this.Exec(CheckForBookingPlace, abType);
        }

        /// <summary>
        /// Results are cached for up to ten minutes, so tariff changes may not show up at once.
        /// </summary>
        [Cache(MaxMinutes = 10)]
        protected virtual bool CheckForBookingPlaceInternal(DbManager db, int id)
        {
            var at = db.GetTable<Activity>();
            var tar = db.GetTable<BaseTariff>();
            // True when any tariff paid with this abonement type covers an activity's good and
            // does not deny booking.
            return (from a in at
                    join t in tar
                        on a.Good.Id equals t.Good.Id
                    where t.PayRight.Id == id && t.PayByBooking != Model.Tariffs.BookingPayMethod.DenyBooking
                    select t).FirstOrDefault() != null;
        }
    }
}
