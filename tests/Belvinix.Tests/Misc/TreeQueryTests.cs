/*
 * Checks the tree queries of SqlQueryEx on a temporary table whose rows point to their parent
 * through the ParentKey column. The table is created and queried on one DbManager, since a TEMP
 * table exists only on the connection that made it.
 */
using System.Linq;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using LinqToDB.Data;
using Xunit;

namespace Belvinix.Tests.Misc
{
    [Collection("Misc")]
    public class TreeQueryTests
    {
        [TableName("tree_node")]
        public class TreeNode
        {
            [PrimaryKey] public int Id { get; set; }
            [ParentKey] public int? ParentId { get; set; }
            public int Amount { get; set; }
        }

        public TreeQueryTests()
        {
            MiscDb.Init();
        }

        /// <summary>A tree (1: 2, 4; 2: 3) and a node outside it (5): down from a root, up from a leaf, a sum over a subtree.</summary>
        [Fact]
        public void TreesAreWalkedDownAndUp()
        {
            using (var db = new DbManager())
            {
                db.Execute("CREATE TEMP TABLE tree_node (Id integer PRIMARY KEY, ParentId integer NULL, Amount integer NOT NULL)");
                // Node 1 is a root with children 2 and 4, node 3 is under 2, and node 5 is a
                // separate root.
                db.Execute("INSERT INTO tree_node VALUES (1, NULL, 10), (2, 1, 20), (3, 2, 30), (4, 1, 40), (5, NULL, 50)");
                var query = new SqlQueryEx(db);

                // Ids are sorted before comparing, so row order is not part of the check. Down
                // from root 1 all four nodes come back and 5 does not; up from leaf 3 the walk
                // gives 3, 2 and 1.
                Assert.Equal(new[] { 1, 2, 3, 4 }, query.SelectTreeByRoot<TreeNode>(db, 1).Select(n => n.Id).OrderBy(i => i));
                Assert.Equal(new[] { 1, 2, 3 }, query.SelectLeafByNode<TreeNode>(db, 3).Select(n => n.Id).OrderBy(i => i));
                // The sum of Amount under root 2 is 20 + 30 = 50.
                Assert.Equal(50, query.SelectSumByTreeRoot<TreeNode, int>(db, n => n.Amount, 2));
            }
        }
    }
}
