/*
 * Maps one CheckDetail row for BLToolkit: Id is the identity key, CheckId matches ClassCheck's
 * key, and CategoryId and ReturnCheckdetailId may be null.
 */
using BLToolkit.DataAccess;
using BLToolkit.Reflection;

namespace Belvinix.Core.Data.Access
{
    [TableName("CheckDetail")]
    public class ClassCheckDetail
    {
        [PrimaryKey, Identity]
        public int Id;
        public int CheckId;
        public int MasterTransactionId;
        public string Name;
        public decimal Count;
        public decimal Price;
        public string CardCode;
        public int? CategoryId;
        public bool IsdebtClose;
        public string ExtendedData;
        public int TypeGood;
        public int? ReturnCheckdetailId;
    }
}
