/*
 * Electronic money held in one Currency. Its Name and TimeDelay come from that currency, and their
 * setters discard writes.
 */
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;

using System;

using BLToolkit.DataAccess;
using BLToolkit.Mapping;

namespace Belvinix.Core.Data.Model.MoneyStocks
{
    /// <summary>
    /// Деньги в электронном виде - необходимо указать валюту.
    /// <para>Синонимы: электронный сервис.</para>
    /// </summary>
    public abstract class Money : MoneyBase, ITimeDelay
    {
        [MapIgnore]
        public override string Name
        {
            // An empty or null currency name is replaced by the NoName2 resource before
            // formatting.
            get { return string.Format ( Properties.Resources.Money_Name_Format, string.IsNullOrEmpty ( Currency.Name ) ? Properties.Resources.NoName2 : Currency.Name ); }
            set { }
        }

        public static Money Create ( decimal amount, Currency currency, SuperAccount owner = null )
        {
            Money money = CreateInstance<Money> ( );
            money.Amount = amount;
            money.Currency = currency;
            // Without an owner, the Owner property is left as the new instance has it.
            if ( owner != null )
                money.Owner = owner;
            return money;
        }

        public override bool BlocksClientDelete ( bool isTotalDelete, DateTime when )
        {
            // Only a total delete can proceed, and then only with a zero balance: Amount 0 does
            // not block it, while Amount 5 does.
            return ( !isTotalDelete || Amount != Decimal.Zero );
        }

        [MapIgnore]
        public float TimeDelay
        {
            get { return Currency.TimeDelay; }
            set {}
        }
    }
}
