/*
 * Carries one abonement movement for ClientPay: the client abonement, the organisation abonement
 * and the amount.
 */
namespace Belvinix.Core.MeansOfPay.ServicePointActivities
{
    using Belvinix.Core.Data.Model.Abonements;
    public class AbonementMoveDesc
    {
        public Abonement ClientAbonement;
        public Abonement OrgAbonement;
        public decimal Amount;
    }
}
