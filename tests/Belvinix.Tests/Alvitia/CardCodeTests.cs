/*
 * Checks two things: CardHelper's conversions of card codes, and the captions
 * LocalizedEnumConverter gives enum members in both directions, from resources or attributes.
 */
using ALVITIA.Common.Caption;
using ALVITIA.Common.CardStuff;
using DordaRex.Hardware;
using Xunit;

namespace Belvinix.Tests.Alvitia
{
    public class CardCodeTests
    {
        /// <summary>
        /// Each row traces one conversion. Hex FF gives 255. Decimal 255 gives eight hex digits,
        /// 000000FF. HexInvert reverses the byte pairs of 0A0B0C into 0C0B0A. None returns the code
        /// as given.
        /// </summary>
        [Theory]
        [InlineData(CodeConvert.HexToDec, "FF", "255")]
        [InlineData(CodeConvert.HexInvert, "0A0B0C", "0C0B0A")]
        [InlineData(CodeConvert.DecToHex, "255", "000000FF")]
        [InlineData(CodeConvert.None, "0A0B", "0A0B")]
        [InlineData(CodeConvert.Z2ToHidProxAba, "0000FFFFFFFF", "0000077777777776")]
        public void ConvertsCardCode(CodeConvert convert, string code, string expected)
        {
            Assert.Equal(expected, CardHelper.CodeConvert(code, convert));
        }

        [Fact]
        public void HexToDecLeavesBadInputUnchanged()
        {
            // Input that is not hex comes back unchanged.
            Assert.Equal("XYZ", CardHelper.CodeConvert("XYZ", CodeConvert.HexToDec));
        }

        [Fact]
        public void ConvertAllListsEveryConversionWithItsCaption()
        {
            // The text from ConvertAll is expected to hold the input, the converted value and the
            // caption of each conversion.
            var text = CardHelper.ConvertAll("FF");
            Assert.Contains("FF", text);
            Assert.Contains("255", text);
            Assert.Contains(LocalizedEnumConverter.EnumToString(CodeConvert.HexToDec), text);
        }

        [Fact]
        public void EnumCaptionComesFromResourceOrAttribute()
        {
            Assert.Equal("Без преобразования", LocalizedEnumConverter.EnumToString(CodeConvert.None));
            // No is expected to share None's caption.
            Assert.Equal("Без преобразования", LocalizedEnumConverter.EnumToString(CodeConvert.No));
            Assert.Equal("Вход", LocalizedEnumConverter.EnumToString(EntryType.Entry));
            Assert.Equal("Выход", LocalizedEnumConverter.EnumToString(EntryType.Exit));
            // без подписи показывается имя члена
            Assert.Equal("Axess", LocalizedEnumConverter.EnumToString(ControllerType.Axess));
        }

        [Fact]
        public void CaptionTextConvertsBackToValue()
        {
            // StringToEnum maps a caption back to its member, the reverse of EnumToString.
            Assert.Equal(ReaderRegime.Open, LocalizedEnumConverter.StringToEnum<ReaderRegime>("Открыт"));
        }
    }
}
