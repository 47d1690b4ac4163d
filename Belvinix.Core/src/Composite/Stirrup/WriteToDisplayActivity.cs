/*
 * Builds the text and indication shown when a payment mean is used, by checking the pay mean
 * against money, abonement, count ticket and bonus in turn. Each match may overwrite or extend the
 * message, and some mark the pass as the last one. Afterwards the indication falls back to the
 * owner's client category when the pay mean shows none. A configured last-pass code then overrides
 * it.
 */
using System;
using System.Linq;
using Belvinix.Common.Misc;
using Belvinix.Common.Misc.Extensions.System;
using Belvinix.Common.Misc.JetBrains.Annotations;
using Belvinix.Core.Controllers;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.ServicePoints.Base;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Helpers;
using Belvinix.Core.Properties;
using Belvinix.Core.Transaction.Terminators;

namespace Belvinix.Core.Composite.Stirrup
{
    public class WriteToDisplayActivity
    {
        #region WriteToDisplay

        /// <summary>
        /// Returns the message with an indication that may be null when the pay mean implements no
        /// IIndicate and no last-pass code applies.
        /// </summary>
        [NotNull]
        public static IndicationInfo WriteToDisplay(DateTime operationTime, AccountStock payMean, AccountStock bonusPayMean = null, decimal cost = 0, decimal bonusCost = 0)
        {
            var msg = "";
            Indicate classicIndicate = null;

            if (operationTime == default(DateTime))
                throw new ArgumentException("operationTime not set", nameof(operationTime));

            if (payMean is IIndicate withBackgroundImage)
                classicIndicate = withBackgroundImage.Indicator;

            var isLastPass = false;

            // The message shows balance, cost and remainder. It is the last pass when the
            // remainder is at most one cost; for example, 150 minus 100 leaves 50, which is at
            // most 100.
            if (payMean is Money)
            {
                msg = string.Format(Resources.WriteToDisplayActivity_WriteToDisplay_DepositFormat,
                    payMean.Amount, cost, payMean.Amount - cost);
                isLastPass = payMean.Amount - cost <= cost;
            }

            if (!(payMean is Abonement subscription))
            {
            }
            else
            {
                var stub = subscription;
                // Minutes left until the abonement end; between 0 and 15, exclusive, the rounded
                // value is shown, for example 12.6 as 13, and the pass is marked last.
                var minsPassed = (stub.End - operationTime).TotalMinutes;

                if (minsPassed < 15 && minsPassed > 0)
                {
                    msg = string.Format(stub.AbonementType.Abonement15Min(Math.Round(minsPassed)), new object[0]);
                    isLastPass = true;
                }
                else
                {
                    // An unlimited abonement gets a different message when it ends on the
                    // operation day.
                    if (!stub.IsLimited)
                    {
                        msg = stub.End.Date == operationTime.Date
                            ? stub.AbonementToday()
                            : stub.Abonement();
                    }
                    else
                    {
                        // The earlier of TillDate and End is shown; a null TillDate falls back to
                        // End.
                        var tillDate = (stub.TillDate ?? stub.End) < stub.End ? stub.TillDate.Value : stub.End;
                        msg = tillDate.Date == operationTime.Date
                            ? stub.AbonementLimitedToday(tillDate)
                            : stub.AbonementLimited(tillDate);
                    }
                }
            }

            if (!(payMean is CountTicket tck))
            {
            }
            else
            {
                var cct = tck.TicketType;
                
                // Sums every active count ticket of the owner with the same type, after each one
                // tries to activate at the operation time. Only tickets with an applied time
                // pattern whose start and end include the time are counted.
                var ctl = tck.Owner.AccountStocks
                    .Where(a => a.IsActive && a is CountTicket && (a as CountTicket).TicketType.Equals(cct))
                    .Select(a => a as CountTicket)
                    .ToList();

                ctl.ForEach(a => a.TryActivate(false, operationTime));

                var nac = ctl.Where(a => a.IsTimePatternApplied && operationTime >= a.Start && operationTime <= a.End)
                    .Sum(a => a.Amount);

                // More than one remaining visit shows the count; for example, two tickets of 1
                // give 2. Otherwise the last-time message is shown and the pass is marked last.
                if (nac > 1)
                {
                    msg = tck.Ticket(nac);
                }
                else
                {
                    msg = cct.TicketLastTime();
                    isLastPass = true;
                }
            }

            if (payMean is Bonus || (bonusPayMean != null && bonusCost > decimal.Zero))
            {
                // The pay mean is used if it is a bonus, otherwise the extra bonus mean; when
                // neither is a bonus, an exception is thrown.
                var bonusStocks = payMean as Bonus ??
                            bonusPayMean as Bonus;

                if (bonusStocks == null)
                    throw new ArgumentException("invalid bonus stocks");

                // A money payment with a positive cost gets the bonus text appended; in every
                // other case the bonus text replaces the message.
                if (payMean is Money && cost > decimal.Zero)
                    msg += string.Format(Resources.WriteToDisplayActivity_WriteToDisplay_BonusFormat1, 
                        bonusStocks.BonusType.Name, bonusCost);
                else
                    msg = string.Format(Resources.WriteToDisplayActivity_WriteToDisplay_BonusFormat2, bonusStocks.BonusType.Name, bonusStocks.Amount, bonusCost, bonusStocks.Amount - bonusCost);
            }
            //if payMean has no indication, use the indication of the owner's client category, if it has one
            if (classicIndicate != null && classicIndicate.AccessCode == Indicate.NoIndicate.AccessCode)
            {
                var parent = payMean.Owner;
                if (parent.ClientCategory.Indicator.AccessCode != Indicate.NoIndicate.AccessCode)
                    classicIndicate = parent.ClientCategory.Indicator;
            }

            // A zero configured code turns off the last-pass override.
            if (isLastPass && Configuration.Global.LastPassAccessCode != 0)
            {
                classicIndicate = Indicate.CreateInstance();
                classicIndicate.AccessCode = Configuration.Global.LastPassAccessCode;
            }
            return new IndicationInfo { MessageToDisplay = msg, Indication = classicIndicate };
        }


        #endregion
    }

    #region External types

    /// <summary>
    /// Pairs the display message with its indication for the caller.
    /// </summary>
    public class IndicationInfo
    {
        public Indicate Indication;
        public string MessageToDisplay;
    }

    #endregion
}
