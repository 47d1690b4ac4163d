/*
 * Checks the log text of a contract object: the type name, a colon, then every field as Name=value
 * separated by spaces. Unset fields such as DopInfo and Email appear with an empty value.
 */
using System;
using HttpService.Contracts;
using Xunit;

namespace Belvinix.Tests.Contracts
{
    public class WithToStringTests
    {
        [Fact]
        public void ListsFieldsForLog()
        {
            var text = new CardInfo { Account = 7, Holder = "Иванов", Card = "123" }.ToString();
            Assert.StartsWith("CardInfo: Account=7 ", text);
            Assert.Contains(" Holder=Иванов ", text);
            Assert.Contains(" DopInfo= ", text);
            Assert.EndsWith(" Card=123 Email=", text);
        }
    }
}
