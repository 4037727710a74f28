/*
 * Binds every option of the mod to the BepInEx config file and keeps the resulting entries. The
 * constructor binds the shop switches, the decoration settings and one bool per piece in
 * Themes.Catalog. It then adds one ItemKind per game item type, each with an in-shop count and a
 * purchase limit, followed by panel window state tagged as hidden. Entries that affect how shelves
 * look share one handler that raises LookChanged. Other entries, such as the shelf count or the
 * unaffordable-items switch, do not raise it. Look copies the current look values into a
 * ShelfLook, and KindOf and PieceOn answer lookups against what the constructor stored.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace ExtraShelves
{
    /// <summary>
    /// Pairs one game item type with its two bound entries. Extra is a fixed value given in the
    /// Kind call; only energy crystals set it, to 1.
    /// </summary>
    internal sealed class ItemKind
    {
        public SemiFunc.itemType Type;
        public string Label;
        public ConfigEntry<int> InShop;
        public ConfigEntry<int> Limit;
        public int Extra;
    }

    internal sealed class Settings
    {
        /// <summary>
        /// Passed as the tag of every entry that Hidden binds.
        /// </summary>
        private const string HideFromModsMenu = "HideFromREPOConfig";
        /// <summary>
        /// BepInEx orders sections by name, so the number prefixes keep this order. "Z.Settings
        /// Panel" in Hidden sorts last.
        /// </summary>
        private const string Shop = "1. Shop";
        private const string InShop = "2. Items In Shop";
        private const string Limits = "3. Purchase Limits";
        private const string Decor = "4. Decorations";

        public ConfigEntry<bool> Enabled;
        public ConfigEntry<ShelfTheme> Theme;
        public ConfigEntry<int> ExtraShelves;
        public ConfigEntry<bool> AutoShelves;
        public ConfigEntry<bool> ShowUnaffordable;
        public ConfigEntry<bool> FillEverySpot;
        public ConfigEntry<bool> OtherModsItems;
        public ConfigEntry<bool> SingleUseUpgrades;
        public ConfigEntry<bool> ShelfLights;
        public ConfigEntry<bool> StepInFront;
        public ConfigEntry<bool> Log;
        public ConfigEntry<bool> MakeRoom;
        public ConfigEntry<int> DecorAmount;
        public ConfigEntry<int> GlowStrength;
        public ConfigEntry<bool> Animate;
        public ConfigEntry<KeyCode> PanelKey;
        public ConfigEntry<float> PanelScale;
        public ConfigEntry<float> PanelOpacity;
        public ConfigEntry<float> PanelX;
        public ConfigEntry<float> PanelY;
        public ConfigEntry<string> PanelTab;
        public ConfigEntry<string> CardOrder;
        public ConfigEntry<string> CardsFolded;
        public ConfigEntry<bool> WindowLocked;
        public ConfigEntry<bool> CardsLocked;
        public ConfigEntry<float> PanelW;
        public ConfigEntry<float> PanelH;

        /// <summary>
        /// Filled in the order of the Kind calls below. KindOf searches it front to back and
        /// returns the first match.
        /// </summary>
        public readonly List<ItemKind> Kinds = new List<ItemKind>();

        /// <summary>
        /// Keyed by Piece.Key. If the catalog holds two pieces with the same key, the later one
        /// replaces the earlier entry here.
        /// </summary>
        private readonly Dictionary<string, ConfigEntry<bool>> _pieces = new Dictionary<string, ConfigEntry<bool>>();
        private readonly ConfigFile _file;

        public Settings(ConfigFile file)
        {
            _file = file;

            Enabled = file.Bind(Shop, "Enabled", true, "Master switch. Off = the shop is left exactly as the game makes it (no extra shelves, no changed numbers).");
            Theme = file.Bind(Shop, "Shelf Theme", ShelfTheme.Auto,
                "Look of the extra shelves. Auto = by today's date: Halloween (1 Oct - 2 Nov), Christmas (1 - 26 Dec), New Year (27 Dec - 6 Jan), Easter (the week before Easter Sunday up to Easter Monday), Spring (from the start of spring to 20 Jun), otherwise Classic. New Year, Spring and Easter are locked outside their season and open at 00:00 on their date: New Year on 1 Dec (until 10 Jan), Spring on 1 Feb (until 20 Jun), Easter on 1 Mar (until Easter Monday). The host's choice is used by everyone.");
            // AcceptableValueRange keeps the stored value within 0–2, including values edited by
            // hand in the file.
            ExtraShelves = file.Bind(Shop, "Extra Shelves", 1, new ConfigDescription(
                "How many extra shelves are placed in the shop at least (host, at most 2). Not every shop has room for both: then fewer are placed.",
                new AcceptableValueRange<int>(0, 2)));
            AutoShelves = file.Bind(Shop, "Auto Extra Shelves", true, "Host: when the shop has more items than spots, more shelves are added by themselves (up to 2), so every item gets a place. Also when other mods add items.");
            ShowUnaffordable = file.Bind(Shop, "Show Items You Cannot Afford", true, "Host: items that cost more than the team has are put on the shelves too (the game leaves most of them out).");
            FillEverySpot = file.Bind(Shop, "Fill Every Spot", true, "Host: every free spot gets an item, instead of the game's fixed number of items per visit.");
            OtherModsItems = file.Bind(Shop, "Change Items Of Other Mods", false, "Host: the numbers below also change items and upgrades that other mods add. Off = those keep the numbers their own mod gave them.");
            SingleUseUpgrades = file.Bind(Shop, "Change Single-Use Upgrades", false, "Host: upgrades that the game sells only once also get the number below.");
            StepInFront = file.Bind(Shop, "Step In Front", true, "A step (30 cm high, with a slope, a little in front of the shelf) for every extra shelf: stand on it to reach the top board.");
            ShelfLights = file.Bind(Shop, "Shelf Lights", true, "The lamps of the extra shelves (and their theme glow). Off = no extra lights (a little faster on slow PCs).");
            Log = file.Bind(Shop, "Item Log", false, "Writes every item number and every shelf that is placed to the BepInEx log.");
            MakeRoom = file.Bind(Shop, "Make Room For Other Shop Mods", true, "When another mod also changes how the shop is filled, this mod leaves the shop alone (no double shelves, no fighting over the numbers).");
            DecorAmount = file.Bind(Decor, "Decoration Amount", 2, new ConfigDescription(
                "How much is put on and around the shelves. 0 = none (plain shelf), 1 = a few pieces, 2 = normal, 3 = lots.",
                new AcceptableValueRange<int>(0, 3)));
            GlowStrength = file.Bind(Decor, "Glow Strength", 100, new ConfigDescription(
                "Brightness of everything that glows (bulbs, sign, candles, fireworks), in percent. 0 = nothing glows.",
                new AcceptableValueRange<int>(0, 200)));
            Animate = file.Bind(Decor, "Animate", true, "Bulbs twinkle, candles flicker and fireworks pulse. Off = everything glows steadily.");
            // Themes.Catalog must already be filled when Settings is constructed, which happens in
            // the plugin's Awake.
            foreach (Piece piece in Themes.Catalog)
            {
                _pieces[piece.Key] = file.Bind(Decor, piece.ConfigName, true, piece.Description);
            }

            // Arguments are in-shop default, in-shop maximum and limit maximum. Upgrades, for
            // example, default to 10 in the shop, accept −1 to 50 there, and allow a limit of 0 to
            // 70. Labels act as config keys in both sections, so each must be unique.
            Kind(SemiFunc.itemType.item_upgrade, "Upgrades", 10, 50, 70);
            Kind(SemiFunc.itemType.healthPack, "Health packs", 15, 40, 20);
            Kind(SemiFunc.itemType.power_crystal, "Energy crystals", 10, 20, 20, extra: 1);
            Kind(SemiFunc.itemType.melee, "Melee weapons", 3, 25, 20);
            Kind(SemiFunc.itemType.gun, "Guns", 3, 20, 20);
            Kind(SemiFunc.itemType.grenade, "Grenades", 2, 20, 20);
            Kind(SemiFunc.itemType.mine, "Mines", 1, 20, 20);
            Kind(SemiFunc.itemType.gun_rocket, "Launchers", 0, 20, 20);
            Kind(SemiFunc.itemType.drone, "Drones", 5, 20, 20);
            Kind(SemiFunc.itemType.orb, "Orbs", 3, 20, 20);
            Kind(SemiFunc.itemType.tracker, "Trackers", 1, 20, 20);
            Kind(SemiFunc.itemType.tool, "Tools", 1, 20, 20);
            Kind(SemiFunc.itemType.cart, "Carts", 2, 4, 20);
            Kind(SemiFunc.itemType.pocket_cart, "Pocket carts", 1, 4, 20);
            Kind(SemiFunc.itemType.truck_full, "Vehicles", 1, 5, 20);

            // Window state: saved in the settings file, not shown in config managers.
            PanelKey = Hidden("Panel Key", KeyCode.F3, "Key that opens / closes the EXTRA SHOP SHELVES panel (main menu, lobby, shop and levels).");
            PanelScale = Hidden("Panel Scale", 1f, "Size of the panel (text and controls).", new AcceptableValueRange<float>(0.75f, 2f));
            PanelOpacity = Hidden("Panel Opacity", 0.96f, "Background opacity of the panel.", new AcceptableValueRange<float>(0.4f, 1f));
            PanelX = Hidden("Panel X", 70f, "Last position of the panel (left).");
            PanelY = Hidden("Panel Y", 70f, "Last position of the panel (top).");
            PanelTab = Hidden("Panel Page", "Shop", "Last page shown in the panel.");
            CardOrder = Hidden("Card Order", "", "The order of the cards on each page (drag a card by its title).");
            CardsFolded = Hidden("Folded Cards", "", "Cards that are folded (click a card's title).");
            WindowLocked = Hidden("Lock Window Size", false, "On: the panel keeps its size (it can still be moved). Off: a corner at the bottom right lets you drag the panel to the size you want.");
            CardsLocked = Hidden("Lock Card Order", false, "On: the cards cannot be dragged to another place (a click on a title still folds the card). Off: hold a card's title and drag it up or down.");
            PanelW = Hidden("Panel Width", 980f, "Last width of the panel.");
            PanelH = Hidden("Panel Height", 680f, "Last height of the panel.");

            // One shared handler. The null check lets settings change safely before anything has
            // subscribed to LookChanged.
            EventHandler changed = delegate { if (LookChanged != null) LookChanged(); };
            Theme.SettingChanged += changed;
            ShelfLights.SettingChanged += changed;
            StepInFront.SettingChanged += changed;
            DecorAmount.SettingChanged += changed;
            GlowStrength.SettingChanged += changed;
            Animate.SettingChanged += changed;
            foreach (ConfigEntry<bool> entry in _pieces.Values)
            {
                entry.SettingChanged += changed;
            }
        }

        internal event Action LookChanged;

        /// <summary>
        /// The label is used as the key in both the InShop and Limits sections, and in lower case
        /// inside each description text. Every limit defaults to 0, which means no limit.
        /// </summary>
        private void Kind(SemiFunc.itemType type, string label, int shopDefault, int shopMax, int limitMax, int extra = 0)
        {
            Kinds.Add(new ItemKind
            {
                Type = type,
                Label = label,
                Extra = extra,
                InShop = _file.Bind(InShop, label, shopDefault,
                    new ConfigDescription("How many of EACH " + Lower(label) + " item can be in the shop. -1 = the game's own number.",
                        new AcceptableValueRange<int>(-1, shopMax))),
                Limit = _file.Bind(Limits, label, 0,
                    new ConfigDescription("How many " + Lower(label) + " can be bought in total (per item, whole run). 0 = no limit.",
                        new AcceptableValueRange<int>(0, limitMax)))
            });
        }

        private static string Lower(string s)
        {
            return s.ToLowerInvariant();
        }

        /// <summary>
        /// Values are clamped again even though their ranges already limit them. This keeps the
        /// Amounts index within 0–3, so ShelfLook.Amounts needs at least four entries. Glow scales
        /// percent by 1.6: 100 gives 1.6, 200 gives 3.2, 0 gives 0.
        /// </summary>
        internal ShelfLook Look(ShelfTheme theme)
        {
            return new ShelfLook
            {
                Theme = theme,
                Amount = ShelfLook.Amounts[Mathf.Clamp(DecorAmount.Value, 0, 3)],
                Glow = Mathf.Clamp(GlowStrength.Value, 0, 200) / 100f * 1.6f,
                Lamps = ShelfLights.Value,
                Animate = Animate.Value,
                Log = Log.Value,
                Step = StepInFront.Value,
                PieceOn = PieceOn
            };
        }

        /// <summary>
        /// Returns null for a piece whose key was not in Themes.Catalog when the constructor ran.
        /// </summary>
        internal ConfigEntry<bool> PieceEntry(Piece p)
        {
            ConfigEntry<bool> entry;
            return _pieces.TryGetValue(p.Key, out entry) ? entry : null;
        }

        internal bool PieceOn(Piece p)
        {
            ConfigEntry<bool> entry = PieceEntry(p);
            // A piece with no entry counts as switched on.
            return entry == null || entry.Value;
        }

        internal ItemKind KindOf(SemiFunc.itemType type)
        {
            foreach (ItemKind k in Kinds)
            {
                if (k.Type == type)
                {
                    return k;
                }
            }
            return null;
        }

        /// <summary>
        /// Every hidden entry goes into one section; a null range puts no limit on the value.
        /// </summary>
        private ConfigEntry<T> Hidden<T>(string key, T defaultValue, string description, AcceptableValueBase range = null)
        {
            return _file.Bind("Z.Settings Panel", key, defaultValue, new ConfigDescription(description, range, HideFromModsMenu));
        }
    }
}
