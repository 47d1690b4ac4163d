/*
 * Maps rows of the User2Groups table, each linking one user Id to one group Id.
 */
using BLToolkit.DataAccess;

namespace AAASecurity
{
    [TableName("User2Groups")]
    public class User2Group
    {
        public int UserId { get; set; }
        public int GroupId { get; set; } 
    }
}
