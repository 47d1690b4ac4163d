/*
 * Single transaction record with public fields, including eight VatPrc and eight VatSum fields
 * lettered A to H. WithToString renders all of them as name=value.
 */
using System;

namespace HttpService.Contracts
{
    public class TransactionInfo : WithToString<TransactionInfo>
    {
        public int Account;
        public string Card;
        public int Check;
        /// <summary>
        /// Formatted through AppendFormat without a format provider, so the printed date follows
        /// the current culture's default pattern.
        /// </summary>
        public DateTime Date;
        public int Kind;
        public int PersonId;
        public int Restaurant;
        public int Summa;
        public int Unit;
        public int VatPrcA;
        public int VatPrcB;
        public int VatPrcC;
        public int VatPrcD;
        public int VatPrcE;
        public int VatPrcF;
        public int VatPrcG;
        public int VatPrcH;
        public int VatSumA;
        public int VatSumB;
        public int VatSumC;
        public int VatSumD;
        public int VatSumE;
        public int VatSumF;
        public int VatSumG;
        public int VatSumH;
    }
}
