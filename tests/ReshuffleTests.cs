/*
 * Checks when a shop shuffle is refused and what a finished shuffle changes. Stock lists the names
 * of the items standing on volumes, ordered by volume position. Two readings therefore differ only
 * when items moved between spots or were replaced.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ExtraShelves.Tests
{
    public class ReshuffleTests : World
    {
        private static string Stock => string.Join(",", Object.FindObjectsOfType<ItemAttributes>().Where(a => a.OnVolume)
            .OrderBy(a => a.volume.transform.position.x).ThenBy(a => a.volume.transform.position.y).ThenBy(a => a.volume.transform.position.z).Select(a => a.item.itemName));

        [Fact]
        public void BlockedReasons()
        {
            Do("key F3", "frames 2");
            Click("Items in shop");
            Assert.Contains("Only in a shop.", Screen);
            // Outside a shop the button shows why it is blocked, and no shuffle starts.
            Click("Shuffle the shop");
            Assert.False(Reshuffle.Busy);
            Do("key F3", "shop 1", "mp client");
            Assert.Equal("Only the host can shuffle the shop.", Reshuffle.Blocked());
            Do("mp host");
            O.Enabled.Value = false;
            Assert.StartsWith("The mod is off", Reshuffle.Blocked());
            O.Enabled.Value = true;
            // Run starts a shuffle that spans several frames. Until it ends a second shuffle is
            // refused, and 20 frames later nothing blocks.
            Reshuffle.Run();
            Assert.Equal("A shuffle is already running.", Reshuffle.Blocked());
            Do("frames 20");
            Assert.Null(Reshuffle.Blocked());
        }

        [Fact]
        public void ShuffleKeepsAHeldItem()
        {
            Do("shop 1", "grab Drone Battery");
            // The grabbed battery is the only item off a volume. After the shuffle it must still
            // be held, and the number of items on volumes must be unchanged.
            ItemAttributes held = Object.FindObjectsOfType<ItemAttributes>().Single(a => !a.OnVolume);
            string before = Stock;
            int count = Object.FindObjectsOfType<ItemAttributes>().Count(a => a.OnVolume);
            Do("key F3", "frames 2");
            Click("Items in shop");
            Click("Shuffle the shop");
            Assert.Contains("Shuffling...", Screen);
            Do("frames 20");
            Assert.Contains(Reshuffle.Last, Screen);
            Assert.NotEqual(before, Stock);
            Assert.True(held != null && !held.OnVolume);
            Assert.Equal(count, Object.FindObjectsOfType<ItemAttributes>().Count(a => a.OnVolume));
        }
    }
}
