/*
 * Cash-desk service point stored in the ServicePoint table and identified by SpType. Besides
 * construction, it lists the categories of its active abonement, ticket and insurance stock items.
 */
using System.Collections.Generic;
using System.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Insurance;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.ServicePoints.Base;

namespace Belvinix.Core.Data.Model.ServicePoints
{
    [TableName(@"ServicePoint")]
    public abstract class CashDesk : ServicePoint
    {
        /// <summary>
        /// Fixed discriminator that tells this service point apart from the others sharing the
        /// table.
        /// </summary>
        public override ServicePointType SpType
        {
            get
            {
                return ServicePointType.CashDesk;
            }
        }


        /// <summary>
        /// The class is abstract, so TypeAccessor builds and instantiates a concrete subclass.
        /// </summary>
        public static CashDesk CreateInstance()
        {
            return TypeAccessor.CreateInstance<CashDesk>();
        }

        public List<AbonementType> GetAbonements()
        {
            // Keeps only the active AbonementTypeStock items that FindAll returns and projects
            // each to its AbonementType.
            return FindAll<AbonementTypeStock>(a => a.IsActive).Select(a => a.AbonementType).ToList();
        }

        public List<CountTicketType> GetTickets()
        {
            return FindAll<CountTicketTypeStock>(a => a.IsActive).Select(a => a.TicketType).ToList();
        }

        public List<InsuranceCategory> GetInsurances()
        {
            // Each active insurance's StockCategory is cast to InsuranceCategory; a category of
            // any other type throws InvalidCastException.
            return FindAll<Insurance.Insurance>(a => a.IsActive).Select(a => (InsuranceCategory)a.StockCategory).ToList();
        }
    }
}
