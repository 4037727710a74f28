/*
 * Checks how the mod changes the stock of a shop visit: item counts per kind, purchase limits,
 * money and spot rules, items of other mods and single-use upgrades. It also checks that the mod
 * stands aside when another shop mod is loaded. Kinds counts the distinct items present.
 * WithOtherMod copies a second shop mod into the plugins folder and restarts before the test goes
 * on.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace ExtraShelves.Tests
{
    public class ShopTests : World
    {
        /// <summary>
        /// Counts distinct items, not spawned copies.
        /// </summary>
        private static int Kinds => Object.FindObjectsOfType<ItemAttributes>().Select(a => a.item).Distinct().Count();

        /// <summary>Starts again with the other mod's two plug-ins in BepInEx/plugins.</summary>
        private void WithOtherMod()
        {
            Directory.CreateDirectory(Path.Combine(Root, "plugins"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "OtherShopMod.dll"), Path.Combine(Root, "plugins", "OtherShopMod.dll"));
            Host.Start();
        }

        [Fact]
        public void NumbersInTheShopAndTheLog()
        {
            O.Kinds.Single(k => k.Label == "Drones").InShop.Value = 2;
            O.Log.Value = true;
            Do("shop 1");
            // Setting Drones to 2 gives two of each drone while other kinds keep their numbers,
            // and the log shows the game's own count beside it. A value of -1 goes back to the
            // game's number.
            Assert.Equal(2, Items("Item Drone Battery"));
            Assert.Equal(2, Items("Item Drone Feather"));
            Assert.Equal(11, Items("Item Power Crystal"));
            Assert.Contains("Item Item Drone Battery (Drones): 2 in the shop (game: 1), bought 0.", Log.ToString());
            O.Kinds.Single(k => k.Label == "Drones").InShop.Value = -1;
            Do("shop 1");
            Assert.Equal(1, Items("Item Drone Battery"));
        }

        [Fact]
        public void PurchaseLimitTakesBoughtItemsOut()
        {
            O.Kinds.Single(k => k.Label == "Drones").Limit.Value = 1;
            // After one battery is bought, a limit of 1 keeps it out of the next visit. The
            // feather was not bought, so it still comes.
            Do("shop 1", "buy Drone Battery", "shop 1");
            Assert.Equal(0, Items("Item Drone Battery"));
            Assert.Equal(1, Items("Item Drone Feather"));
        }

        [Fact]
        public void MoneyAndSpotsAsTheRulesSay()
        {
            StatsManager.instance.runCurrency = 0;
            Do("shop 1");
            Assert.Equal(22, Kinds);   // every item but the launcher (0 in the shop)
            O.ShowUnaffordable.Value = false;
            Do("shop 1");
            // With no money and Show unaffordable off, items that cost too much are left out.
            Assert.True(Kinds < 22);

            O.FillEverySpot.Value = false;
            StatsManager.instance.runCurrency = 1000;
            Do("shop 1");
            // With Fill every spot off, the shop holds just the game's number of items per visit.
            Assert.Equal(ShopManager.ItemsPerVisit, Object.FindObjectsOfType<ItemAttributes>().Length);
        }

        [Fact]
        public void SingleUseUpgradesAndOtherModsItemsKeepTheirNumbers()
        {
            WithOtherMod();
            O.MakeRoom.Value = false;
            O.Kinds.Single(k => k.Label == "Drones").InShop.Value = 2;
            Do("shop 1");
            // Until their options are on, the zapper keeps its 4 instead of the Drones value of 2,
            // and the single-use map upgrade keeps 1. Once the options are on, both follow the
            // settings.
            Assert.Equal(4, Items("Item Drone Zapper"));
            Assert.Equal(1, Items("Item Upgrade Map Player Count"));
            O.OtherModsItems.Value = true;
            O.SingleUseUpgrades.Value = true;
            Do("shop 1");
            Assert.Equal(2, Items("Item Drone Zapper"));
            Assert.Equal(10, Items("Item Upgrade Map Player Count"));
        }

        [Fact]
        public void AnotherShopModGetsTheShop()
        {
            WithOtherMod();
            Do("frames 1");
            Assert.Equal("Example.ShopFiller", ShopHooks.FoundOther);
            // The advice is shown on screen and is gone after 1200 frames, but it stays on the
            // panel.
            Assert.Contains(ShopHooks.Advice, Screen);
            Do("frames 1200");
            Assert.DoesNotContain(ShopHooks.Advice, Screen);
            Do("key F3", "frames 2");
            Assert.Contains("Another shop mod is on. Advice: turn it off (see the Shop page).", Screen);
            Assert.Contains(ShopHooks.Advice, Screen);
            Do("key F3", "shop 1");
            // With the other mod present, no shelves are built and the shop is left at the game's
            // count.
            Assert.Equal(0, Shelves.Count);
            Assert.Equal(ShopManager.ItemsPerVisit, Object.FindObjectsOfType<ItemAttributes>().Length);

            Engine.Reset();
            // After Engine.Reset no patch on ShopInitialize belongs to this plugin. A method with
            // no patch info counts as having no owners.
            Assert.DoesNotContain(ExtraShelvesPlugin.Guid, Harmony.GetPatchInfo(AccessTools.Method(typeof(ShopManager), nameof(ShopManager.ShopInitialize)))?.Owners.ToArray() ?? new string[0]);
        }
    }
}
