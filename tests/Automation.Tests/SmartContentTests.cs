/*
 * Tests a smart content holder's ordering and ownership. Holder records each insert index and
 * removed node instead of changing a scene, and Item carries a ContainerNode with an order value.
 * Items inserted out of order land where their order puts them, and ending an item's ownership
 * removes its node from the holder and raises a change event.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using SmartContent.Common.Holders;
using SmartContent.Common.Items;
using Xunit;

namespace Automation.Tests
{
    public class SmartContentTests
    {
        private sealed class Holder : SmartContentHolderBase
        {
            public readonly List<(int Index, AbstractNode Node)> Inserted = new List<(int, AbstractNode)>();
            public readonly List<AbstractNode> Removed = new List<AbstractNode>();

            public override string Id => "holder";

            /// <summary>
            /// Only records the call; the index is the position the base class chose for the node.
            /// </summary>
            protected override Task InsertContentInternalAsync(int index, AbstractNode node, CancellationToken token)
            {
                Inserted.Add((index, node));
                return Task.CompletedTask;
            }

            protected override Task RemoveContentInternalAsync(AbstractNode node, CancellationToken token)
            {
                Removed.Add(node);
                return Task.CompletedTask;
            }
        }

        private sealed class Item : SmartContentItemBase
        {
            /// <summary>
            /// Each item owns a fresh ContainerNode; Order decides its place among the holder's
            /// items, lower first.
            /// </summary>
            public Item(Game game, int order)
            {
                Node = new ContainerNode(game);
                Order = order;
            }

            /// <summary>
            /// Exposes the protected RemoveOwnershipAsync so the test can end ownership from
            /// outside.
            /// </summary>
            public Task GiveUpOwnership() => RemoveOwnershipAsync();
        }

        [Fact]
        public async Task ItemsGoInByOrderAndLeaveWhenTheirOwnershipEnds()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new GameV3(platform, 1);
            var holder = new Holder();
            var changes = 0;
            holder.OnContentChanged += () => changes++;
            Assert.True(holder.IsEmpty);

            var third = new Item(game, 3);
            var first = new Item(game, 1);
            var second = new Item(game, 2);
            await holder.InsertItemAsync(third, CancellationToken.None);
            await holder.InsertItemAsync(first, CancellationToken.None);
            await holder.InsertItemAsync(second, CancellationToken.None);

            // Worked: order 3 goes in at 0; order 1 goes before it at 0; order 2 lands between
            // them at 1.
            Assert.Equal(new[] { 0, 0, 1 }, holder.Inserted.ConvertAll(i => i.Index));
            Assert.False(holder.IsEmpty);

            await first.GiveUpOwnership();
            Assert.Equal(new[] { first.Node }, holder.Removed);
            // Four changes: three inserts and one removal.
            Assert.Equal(4, changes);

            await holder.RemoveAllItemsAsync(CancellationToken.None);
            Assert.True(holder.IsEmpty);
        }
    }
}
