/*
 * Extends the Check mapping with line fields such as Name, Price, Count and UserLogin, yet carries
 * the CheckDetail table name.
 */
using BLToolkit.DataAccess;

namespace Belvinix.Core.Data.Access
{
    [TableName("CheckDetail")]
    public class ClassCheckEx : ClassCheck
    {
        public string Name;
        public decimal Price;
        public decimal Count;
        public string CardCode;
        public string UserLogin;
        public string GoodsExtendedData;
        public int TypeGood;
        public string KkmName;
        public int? ReturnCheckdetailId;
    }
}
