/*
 * Maps a card printer template row and builds the template's name from its Id.
 */
using Belvinix.Core.Data.Model.Interfaces;
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Model.Misc
{
    [TableName("ShablonsCardPrinter")]
    public class ShablonsCardType : INamedEntity
    {
        [Identity, PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public ShablonType ShablonType { get; set; }

        public string GetTemplateName()
        {
            // Uses the current Id, so the name only points to the row once Id has been assigned.
            return GetTemplateName(Id);
        }

        public static string GetTemplateName(int id)
        {
            // For example, Id 7 gives "ShablonCardPrinter_7".
            return string.Format("ShablonCardPrinter_{0}", id);
        }
    }
}
