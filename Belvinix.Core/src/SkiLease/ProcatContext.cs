/*
 * Loads and holds the organisation a rental workstation works for, its default rental point and an
 * optional geography. The constructor runs SelectObjects in one database session. That session
 * loads the organisation, binds each of its rental points and group inventories to that same
 * account instance, and picks the default point by code. Organisation must be assigned before
 * DefaultSp, because the DefaultSp setter compares the point's account with Organisation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Data.Model.ServicePoints;

namespace Belvinix.Core.SkiLease
{
    public class ProcatContext
    {
        private ProcatService _procatSp;

        /// <exception cref="ArgumentException"><see cref="DefaultSp"/> is set to point with another SA</exception>
        public ProcatContext(int mainSaId, string defaultSpCode, int geographyId)
        {
            SuperAccount sa;
            ProcatService ps;
            Geography geograohy;
            // DefaultSp may be null when no point matches the code.
            SelectObjects(mainSaId, defaultSpCode, geographyId, out sa, out ps, out geograohy);
            Organisation = sa;
            DefaultSp = ps;
            Geography = geograohy;
        }



        private static void SelectObjects(int orgSaId, string defaultSpCode, int geographyId, out SuperAccount sa,
            out ProcatService ps, [CanBeNull] out Geography geography)
        {
            // Requires a positive organisation id. A missing organisation, or one with no rental
            // points, raises InvalidOperationException.
            if (orgSaId <= 0)
                throw new ArgumentOutOfRangeException("orgSaId");
            // All accessors share this DbManager, which is disposed when the method returns.
            using (var dbManager = new BLToolkit.Data.DbManager())
            {
                var saAccessor = SuperAccountAccessor.CreateInstance(dbManager);
                var spAccessor = ProcatServiceAccessor.CreateInstance(dbManager);
                SuperAccount mySa = saAccessor.PlainSelectByKey(orgSaId);
                if (mySa == null)
                {
                    throw new InvalidOperationException("Выбранная организация не найдена");
                }
                //выберем точки прокатов
                ProcatService idefaultsp = null;//св-во для выбора точки прокат по умолчанию
                List<ProcatService> procatServices = spAccessor.SelectAllBySuperAccount(mySa);
                if (procatServices.Count == 0)
                {
                    throw new InvalidOperationException("Выбранная организация не имеет прокатных точек обслуживания");
                }
                foreach (ProcatService service in procatServices)
                {
                    if (service.SuperAccount.Id != mySa.Id)
                        throw new DataException("Неверная работа ацессора");
                    // Replacing the loaded account with mySa makes every point share one instance,
                    // so the DefaultSp setter's reference check passes.
                    service.SuperAccount = mySa;
                    mySa.GetStocksFromSp(service);
                    // A null or empty code selects no point; if several points share the code, the
                    // last one wins.
                    if (service.Code == defaultSpCode && !string.IsNullOrEmpty(defaultSpCode))
                    {
                        idefaultsp = service;
                    }
                }
                //выборка групповых инвентарей
                StockName groupTypeName = MapDictionary.GetStockName<InventoryGroup>();
                // Selects this organisation's group inventory rows by the stock name mapped to
                // InventoryGroup.
                var groups =
                    (from i in dbManager.GetTable<InventoryBase>()
                     where i.StockType == groupTypeName && (i.Owner.Id == mySa.Id)
                     select i).ToList();
                
                var groupAccessor = InventoryBaseAccessor.CreateInstance(dbManager);
                //уточняем статус у базы
                groupAccessor.UploadInventoryList(groups);
                //заменяем идшники на экземпляры наши
                foreach (var group in groups)
                {
                    // As with the points, each group's owner becomes the shared account instance.
                    group.Owner = mySa;
                }


                //geography
                var geographyAccessor = GeographyAccessor.CreateInstance(dbManager);
                // A geography id of zero or less yields a null Geography.
                geography = geographyId > 0 ? geographyAccessor.SelectByKey(geographyId) : null;

                ps = idefaultsp;
                sa = mySa;
            }
        }

        /// <summary>
        /// Географические данные точки, в которой вводится расчет
        /// </summary>
        public Geography Geography { get; private set; }

        /// <summary>
        /// Навание своей организации
        /// </summary>
        public SuperAccount Organisation { get; private set; }

        /// <summary>
        /// Своя прокатная точка, которая устанавливается по умолчанию.
        /// </summary>
        /// <exception cref="ArgumentException">set point with another SA</exception>
        public ProcatService DefaultSp
        {
            get
            {
                return _procatSp;
            }
            set
            {
                // A point whose account is another instance with the same Id is rebound to
                // Organisation. A different Id throws, and null is accepted.
                if (value != null && value.SuperAccount != Organisation)
                {
                    if (value.SuperAccount.Id == Organisation.Id)
                    {
                        value.SuperAccount = Organisation;
                    }
                    else
                    {
                        throw new ArgumentException("Точка прокта не принадлежит выбранной организации");
                    }
                }
                _procatSp = value;
            }
        }
    }
}
