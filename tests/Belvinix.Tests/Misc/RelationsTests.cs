/*
 * Tests RelationsHelper.MapResultSets on two in-memory lists, with no database. The Relation
 * attribute on Owner.Items names OwnerId on Item as the link back to Owner.Id, and the helper
 * fills each owner's list with the items whose key matches.
 */
using System.Collections.Generic;
using Belvinix.Common.Misc.DataAccess.Base;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using Xunit;

namespace Belvinix.Tests.Misc
{
    public class RelationsTests
    {
        public class Owner
        {
            [PrimaryKey] public int Id { get; set; }

            [Relation("OwnerId", Destination = typeof(Item))]
            public List<Item> Items { get; set; }

            public Owner()
            {
                // Every owner starts with an empty list, which the mapping then fills.
                Items = new List<Item>();
            }
        }

        public class Item
        {
            [PrimaryKey] public int Id { get; set; }
            public int OwnerId { get; set; }
        }

        /// <summary>Objects read apart are put into the lists of their owners by key.</summary>
        [Fact]
        public void ResultSetsAreLinkedByKey()
        {
            var owners = new List<Owner> { new Owner { Id = 1 }, new Owner { Id = 2 } };
            var items = new List<Item> { new Item { Id = 10, OwnerId = 2 }, new Item { Id = 11, OwnerId = 1 }, new Item { Id = 12, OwnerId = 2 } };

            RelationsHelper.MapResultSets(Map.DefaultSchema, typeof(Owner), owners, typeof(Item), items);

            // Item 11 has OwnerId 1 and goes to the first owner. Items 10 and 12 go to the second,
            // in their input order.
            Assert.Equal(new[] { 11 }, owners[0].Items.ConvertAll(i => i.Id));
            Assert.Equal(new[] { 10, 12 }, owners[1].Items.ConvertAll(i => i.Id));
        }
    }
}
