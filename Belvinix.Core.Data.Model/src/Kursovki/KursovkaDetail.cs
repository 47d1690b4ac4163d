/*
 * Maps one detail row of a Kursovka, linked to an account stock, with sale and return times, costs
 * and service points. The link to the account stock can be filled from a target object that is set
 * beforehand.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.DetailedStocks;

namespace Belvinix.Core.Data.Model.Kursovki
{
    /// <summary>
    /// KursovkaId maps to Owner.Id. Owner.Id is written on insert but skipped on update, as in
    /// Kursovka.
    /// </summary>
    [MapField("KursovkaId", "Owner.Id")]
    [MapField("KursovkaDetailId", "Id")]
    [Identity(FieldName = "Id")]
    [NonUpdatable(FieldName = "Owner.Id", OnInsert = false)]

    public abstract class KursovkaDetail : DetailStock<Kursovka, KursovkaDetail>
    {
        protected KursovkaDetail()
        {
            // Starts with an empty Kursovka so that the mapped Owner.Id has an object to live on
            // before a real owner is assigned.
            Owner = CreateInstance<Kursovka>();
        }

        [NonUpdatable(OnInsert = false)]
        public abstract int AccountStockId { get; set; }

        public abstract DateTime? ReturnTime { get; set; }

        /// <summary>
        /// These columns are marked nullable for mapping.
        /// </summary>
        [Nullable]
        public abstract Decimal Cost { get; set; }
        [Nullable]
        public abstract Decimal ReturnCost { get; set; }

        [Nullable]
        public abstract int SellServicePointId { get; set; }
        [Nullable]
        public abstract int ReturnServicePointId { get; set; }

        private AccountStock _target;
        /// <summary>
        /// Only stores the reference; AccountStockId stays unchanged until Invalidate runs.
        /// </summary>
        public void SetTarget(AccountStock target)
        {
            _target = target;
        }

        /// <summary>
        /// Copies the target's Id only while AccountStockId is still 0. If the target's Id is still
        /// 0 at that point, nothing changes and a later call tries again. Once set, the value is
        /// kept.
        /// </summary>
        public void Invalidate()
        {
            if (AccountStockId == 0 && _target != null)
            {
                AccountStockId = _target.Id;
            }
        }
    }
}
