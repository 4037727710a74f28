// Two small plug-ins of "another mod", for the tests and for a try in the Host (copy the built
// OtherShopMod.dll into BepInEx/plugins): one adds an item of its own to the game, the other also
// changes how the shop is filled.
using BepInEx;
using HarmonyLib;

namespace OtherShopMod
{
    [BepInPlugin("Example.ItemPack", "Item Pack", "1.0.0")]
    public class ItemPack : BaseUnityPlugin
    {
        private readonly Harmony _harmony = new Harmony("Example.ItemPack");

        private void OnDestroy() { _harmony.UnpatchAll(_harmony.Id); }

        private void Awake()
        {
            _harmony.Patch(AccessTools.Method(typeof(StatsManager), nameof(StatsManager.LoadItems)),
                postfix: new HarmonyMethod(typeof(ItemPack), nameof(AddItem)));
        }

        private static void AddItem(StatsManager __instance)
        {
            __instance.itemDictionary["Item Drone Zapper"] = new Item { itemName = "Item Drone Zapper", itemType = SemiFunc.itemType.drone, value = 9, maxAmountInShop = 4 };
        }
    }

    [BepInPlugin("Example.ShopFiller", "Shop Filler", "1.0.0")]
    public class ShopFiller : BaseUnityPlugin
    {
        private readonly Harmony _harmony = new Harmony("Example.ShopFiller");

        private void OnDestroy() { _harmony.UnpatchAll(_harmony.Id); }

        private void Awake()
        {
            _harmony.Patch(AccessTools.Method(typeof(ShopManager), nameof(ShopManager.GetAllItemsFromStatsManager)),
                postfix: new HarmonyMethod(typeof(ShopFiller), nameof(MoreHealth)));
        }

        /// <summary>Its own rule: two more small health packs in every shop.</summary>
        private static void MoreHealth(ShopManager __instance)
        {
            Item pack = StatsManager.instance.itemDictionary["Item Health Pack Small"];
            __instance.potentialItems.Add(pack);
            __instance.potentialItems.Add(pack);
        }
    }
}
