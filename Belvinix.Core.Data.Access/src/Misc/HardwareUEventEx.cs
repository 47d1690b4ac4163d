/*
 * Extends a HardwareEvent row with its Reader, related through ReaderId, and with a card code
 * converted by that reader's setting. Neither member is mapped to a column.
 */
using Belvinix.Common.Misc.DataAccess;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Model.Hardware;
using DordaRex.Hardware;
using Belvinix.Common.Misc;

namespace Belvinix.Core.Data.Access.Misc
{
    [global::BLToolkit.DataAccess.TableName("HardwareEvent")]
    public class HardwareUEventEx : HardwareEvent
    {
        [RelationAttribute("ReaderId", "ReaderId")]
        [global::BLToolkit.Mapping.MapIgnore]
        public Reader Reader;

        private string _convertedCode;

        [global::BLToolkit.Mapping.MapIgnore]
        public string ConvertedCode
        {
            get
            {
                // The first non-null result is cached, so later changes to Card or Reader are not
                // reflected. A null Card is recomputed on each read.
                if(_convertedCode!=null)
                    return _convertedCode;
                // With no card code or no reader, the raw Card value is returned unchanged.
                if (string.IsNullOrEmpty(Card) || Reader == null)
                    _convertedCode = Card;
                else
                    _convertedCode = CardHelper.CodeConvert(Card, Reader.CodeConvert);
                return _convertedCode;
            }
        }

        [global::BLToolkit.Mapping.MapIgnore]
        public string CardName { get; set; }
    }
}
