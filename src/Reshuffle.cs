using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ExtraShelves
{
    /// <summary>
    /// Puts a fresh set of items on the shop's item volumes (the game's and the extra shelves'),
    /// picked under the same numbers and limits as a new shop. Items that someone holds, or that
    /// left their volume (into a cart or onto the extraction), stay where they are.
    /// </summary>
    internal static class Reshuffle
    {
        internal static bool Busy;
        internal static string Last;

        /// <summary>Null when a shuffle can run now, else why not.</summary>
        internal static string Blocked()
        {
            if (!SemiFunc.RunIsShop() || ShopManager.instance == null || LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
            {
                return "Only in a shop.";
            }
            if (!SemiFunc.IsMasterClientOrSingleplayer())
            {
                return "Only the host can shuffle the shop.";
            }
            if (!ShopHooks.Active)
            {
                return "The mod is off (Enabled, or it makes room for another shop mod).";
            }
            if (Busy)
            {
                return "A shuffle is already running.";
            }
            return null;
        }

        internal static void Run()
        {
            if (Blocked() != null)
            {
                return;
            }
            Busy = true;
            ExtraShelvesPlugin.Self.StartCoroutine(Shuffle());
        }

        private static IEnumerator Shuffle()
        {
            ShopManager shop = ShopManager.instance;
            var stay = new List<Item>();
            int removed = 0;
            foreach (ItemAttributes a in Object.FindObjectsOfType<ItemAttributes>())
            {
                if (a.OnVolume)
                {
                    Object.Destroy(a.gameObject);
                    removed++;
                }
                else
                {
                    stay.Add(a.item);
                }
            }
            // The removed items are gone at the end of this frame.
            yield return null;

            // The game's own steps, with this mod's patches: the spots (and, with Fill Every Spot,
            // the number of items), then every item as often as its number and limit allow.
            shop.itemSpawnTargetAmount = ShopManager.ItemsPerVisit;
            shop.GetAllItemVolumesInScene();
            shop.GetAllItemsFromStatsManager();
            // The items that stay count toward the numbers and the items per visit.
            foreach (Item item in stay)
            {
                shop.potentialItems.Remove(item);
            }
            int target = ExtraShelvesPlugin.Options.FillEverySpot.Value ? shop.itemSpawnTargetAmount : shop.itemSpawnTargetAmount - stay.Count;
            int placed = 0;
            foreach (ItemVolume volume in shop.itemVolumes)
            {
                if (placed >= target || shop.potentialItems.Count == 0)
                {
                    break;
                }
                int pick = Random.Range(0, shop.potentialItems.Count);
                shop.SpawnItem(shop.potentialItems[pick], volume);
                shop.potentialItems.RemoveAt(pick);
                // Ten items a frame, so a full shop does not come in one burst.
                if (++placed % 10 == 0)
                {
                    yield return null;
                }
            }

            Last = "Shuffled: " + removed + " items taken off, " + placed + " new ones put out, " + stay.Count + " kept where they are.";
            ShelfEnv.Log(Last);
            Busy = false;
        }
    }
}
