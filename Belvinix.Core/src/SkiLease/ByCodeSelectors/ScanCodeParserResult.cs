/*
 * Carries what a scanned code was parsed into: a code type, an array of code types, and any
 * inventory, inventory group, Sp service, card or reservation order found. Being a struct, it is
 * copied on assignment.
 */
namespace Belvinix.Core.SkiLease.ByCodeSelectors
{
    using Belvinix.Common;
    using Belvinix.Core.Data.Model.Procat;
    using Belvinix.Core.Data.Model.ServicePoints;
    using Belvinix.Core.Data.Model.Tariffs;
    using Belvinix.Core.Goods;

    public struct ScanCodeParserResult
    {
        public CodeTypes CodeTypes;

        public CodeTypes[] CodeTypesArr;

        public Inventory Inv;

        public InventoryGroup InvG;

        public ProcatService Sp;

        public Data.Model.Base.Card Card;

        public Data.Model.Procat.Reservation.ReservationOrder ReservationOrder;
    }
}
