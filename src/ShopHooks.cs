using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace ExtraShelves
{
    /// <summary>
    /// Harmony patches on the game's shop: the extra shelves before the shop is filled, and the
    /// numbers of "2. Items In Shop", "3. Purchase Limits" and the host rules of "1. Shop".
    /// </summary>
    internal static class ShopHooks
    {
        private static Harmony _harmony;
        /// <summary>The items the game itself loaded; the others come from other mods.</summary>
        private static HashSet<string> _gameItems;

        internal static string FoundOther;
        internal static string Advice;

        /// <summary>
        /// Off with "Enabled" off, or while another shop mod is found and "Make Room For Other Shop
        /// Mods" is on: then the shop is exactly as the game makes it.
        /// </summary>
        internal static bool Active
        {
            get
            {
                Settings o = ExtraShelvesPlugin.Options;
                return o != null && o.Enabled.Value && !(o.MakeRoom.Value && FoundOther != null);
            }
        }

        /// <summary>The game's shop methods that decide what the shop holds.</summary>
        private static IEnumerable<MethodInfo> ShopMethods()
        {
            yield return AccessTools.Method(typeof(ShopManager), nameof(ShopManager.ShopInitialize));
            yield return AccessTools.Method(typeof(ShopManager), nameof(ShopManager.GetAllItemVolumesInScene));
            yield return AccessTools.Method(typeof(ShopManager), nameof(ShopManager.GetAllItemsFromStatsManager));
        }

        internal static void Install()
        {
            _harmony = new Harmony(ExtraShelvesPlugin.Guid);
            // First, so the game's own items are known before another mod adds its own.
            _harmony.Patch(AccessTools.Method(typeof(StatsManager), nameof(StatsManager.LoadItems)),
                postfix: new HarmonyMethod(typeof(ShopHooks), nameof(ItemsLoaded)) { priority = Priority.First });
            _harmony.Patch(AccessTools.Method(typeof(ShopManager), nameof(ShopManager.ShopInitialize)),
                prefix: new HarmonyMethod(typeof(ShopHooks), nameof(BeforeFill)));
            _harmony.Patch(AccessTools.Method(typeof(ShopManager), nameof(ShopManager.GetAllItemVolumesInScene)),
                postfix: new HarmonyMethod(typeof(ShopHooks), nameof(VolumesFound)));
            _harmony.Patch(AccessTools.Method(typeof(ShopManager), nameof(ShopManager.GetAllItemsFromStatsManager)),
                postfix: new HarmonyMethod(typeof(ShopHooks), nameof(ItemsPicked)));
        }

        internal static void Uninstall()
        {
            if (_harmony != null)
            {
                _harmony.UnpatchAll(_harmony.Id);
                _harmony = null;
            }
        }

        /// <summary>Another plug-in's patches on the same shop methods mean another shop mod.</summary>
        internal static void CheckOthers()
        {
            FoundOther = null;
            Advice = null;
            foreach (MethodInfo method in ShopMethods())
            {
                Patches info = Harmony.GetPatchInfo(method);
                if (info == null)
                {
                    continue;
                }
                foreach (string owner in info.Owners)
                {
                    if (!owner.StartsWith(ExtraShelvesPlugin.Guid, StringComparison.Ordinal))
                    {
                        FoundOther = owner;
                        Advice = "Another shop mod (" + owner + ") also changes how the shop is filled. While 'Make Room For Other Shop Mods' is on, "
                            + "this mod leaves the shop to it. Turn one of the two mods off, or switch that setting off to use these shelves and numbers.";
                        ShelfEnv.Warn(Advice);
                        return;
                    }
                }
            }
        }

        private static void ItemsLoaded(StatsManager __instance)
        {
            _gameItems = new HashSet<string>(__instance.itemDictionary.Keys);
        }

        /// <summary>The extra shelves stand before the game gathers the shop's item volumes.</summary>
        private static void BeforeFill()
        {
            if (SemiFunc.RunIsShop() && SemiFunc.IsMasterClientOrSingleplayer())
            {
                Shelves.Place();
            }
        }

        private static void VolumesFound(ShopManager __instance)
        {
            if (Active && ExtraShelvesPlugin.Options.FillEverySpot.Value)
            {
                __instance.itemSpawnTargetAmount = __instance.itemVolumes.Count;
            }
        }

        /// <summary>
        /// Each item as often as its number says. The game's own pick stands for the items the team
        /// can't afford, unless "Show Items You Cannot Afford" puts them all in the running.
        /// </summary>
        private static void ItemsPicked(ShopManager __instance)
        {
            if (!Active)
            {
                return;
            }
            Settings o = ExtraShelvesPlugin.Options;
            StatsManager stats = StatsManager.instance;
            var picked = new HashSet<Item>(__instance.potentialItems);
            __instance.potentialItems.Clear();
            foreach (Item item in stats.itemDictionary.Values)
            {
                if (item.value > stats.runCurrency && !picked.Contains(item) && !o.ShowUnaffordable.Value)
                {
                    continue;
                }
                int n = Number(item);
                for (int i = 0; i < n; i++)
                {
                    __instance.potentialItems.Add(item);
                }
                if (o.Log.Value)
                {
                    ItemKind k = o.KindOf(item.itemType);
                    ShelfEnv.Log("Item " + item.itemName + " (" + (k != null ? k.Label : item.itemType.ToString()) + "): " + n + " in the shop (game: "
                        + GameNumber(item) + "), bought " + stats.Purchased(item.itemName) + (k != null && k.Limit.Value > 0 ? " of " + k.Limit.Value : "") + ".");
                }
            }
        }

        /// <summary>All the items the shop will offer by the numbers, for the automatic shelves.</summary>
        internal static int Offered()
        {
            StatsManager stats = StatsManager.instance;
            int sum = 0;
            if (stats == null)
            {
                return 0;
            }
            foreach (Item item in stats.itemDictionary.Values)
            {
                if (item.value <= stats.runCurrency || ExtraShelvesPlugin.Options.ShowUnaffordable.Value)
                {
                    sum += Number(item);
                }
            }
            return sum;
        }

        /// <summary>
        /// The item's number in the shop: its kind's number (-1 = the game's) within its kind's
        /// purchase limit. Items of other mods and upgrades sold only once keep the game's number
        /// unless their switch is on.
        /// </summary>
        private static int Number(Item item)
        {
            Settings o = ExtraShelvesPlugin.Options;
            ItemKind k = o.KindOf(item.itemType);
            int n = GameNumber(item);
            bool otherMod = _gameItems != null && !_gameItems.Contains(item.itemName);
            bool singleUse = item.itemType == SemiFunc.itemType.item_upgrade && item.maxPurchase && item.maxPurchaseAmount <= 1;
            if (k == null || (otherMod && !o.OtherModsItems.Value) || (singleUse && !o.SingleUseUpgrades.Value))
            {
                return n;
            }
            if (k.InShop.Value >= 0)
            {
                n = k.InShop.Value + k.Extra;
            }
            if (k.Limit.Value > 0)
            {
                n = Math.Min(n, k.Limit.Value - StatsManager.instance.Purchased(item.itemName));
            }
            return Math.Max(0, n);
        }

        /// <summary>The game's own rule: its number in the shop, within what it still sells.</summary>
        private static int GameNumber(Item item)
        {
            int n = item.maxAmountInShop;
            if (item.maxPurchase)
            {
                n = Math.Min(n, item.maxPurchaseAmount - StatsManager.instance.Purchased(item.itemName));
            }
            return Math.Max(0, n);
        }
    }
}
