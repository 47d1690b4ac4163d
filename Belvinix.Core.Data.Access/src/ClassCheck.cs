/*
 * Maps one row of the Check table for BLToolkit. CheckId is its identity primary key, so the
 * database assigns it on insert. The other public fields map to columns of the same names, with
 * money amounts as decimal, a Data timestamp, status and error fields, and ExtendedData.
 */
using System;
using BLToolkit.DataAccess;
using BLToolkit.Reflection;
using System.Xml.Serialization;

namespace Belvinix.Core.Data.Access
{
    [TableName("Check")]
    public class ClassCheck
    {
        [PrimaryKey, Identity]
        public int CheckId;
        public int TypeOper;
        public int Cassa;
        public int Smena;
        public int Nomer;
        public decimal Summa;
        public decimal Nal;
        public decimal Beznal;
        public decimal Chet;
        public decimal Currency;
        public int Status;
        public int Error;
        public string TextError;
        public DateTime Data;
        public decimal Bonus;
        public decimal BonusToAdd;
        public string Card;
        public int UserId;
        public int KkmId;
        public string ExtendedData;
    }
}
