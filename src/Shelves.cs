using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExtraShelves
{
    /// <summary>
    /// Where the shelf code reports to; the plug-in sets the three handlers in its Awake.
    /// </summary>
    internal static class ShelfEnv
    {
        internal static Action<string> Log;
        internal static Action<string> Warn;
        /// <summary>Called with the spot of a shelf that goes.</summary>
        internal static Action<string> Removed;
    }

    /// <summary>
    /// The extra shelves that stand in this shop: placed by the host (or in single player) before
    /// the game fills the shop, or built from the host's layout on a client.
    /// </summary>
    internal static class Shelves
    {
        private sealed class Stand
        {
            public GameObject Root;
            public string Spot;
        }

        private static readonly List<Stand> Standing = new List<Stand>();
        private static List<ShelfModel.Lit> _lit = new List<ShelfModel.Lit>();
        private static ShelfLook _look;
        private static bool _fromHost;
        private static string _token;
        private static float _nextFrame;

        internal static int Count => Standing.Count;
        internal static ShelfTheme ShownTheme { get; private set; }
        internal static List<string> LastSpots { get; private set; } = new List<string>();
        /// <summary>Why the automatic shelves came (or could not), null when they had nothing to do.</summary>
        internal static string AutoNote { get; private set; }

        /// <summary>
        /// Host or single player, when a shop is generated and before the game fills its item
        /// volumes: "Extra Shelves" shelves, and with "Auto Extra Shelves" more, up to 2, while
        /// the items the shop will offer outnumber its item volumes. Fewer where there is no room.
        /// </summary>
        internal static void Place()
        {
            Clear();
            _fromHost = false;
            AutoNote = null;
            if (!ShopHooks.Active)
            {
                return;
            }
            Settings o = ExtraShelvesPlugin.Options;
            int asked = Mathf.Clamp(o.ExtraShelves.Value, 0, 2);
            int spots = UnityEngine.Object.FindObjectsOfType<ItemVolume>().Length;
            int offered = o.AutoShelves.Value ? ShopHooks.Offered() : 0;
            ShownTheme = Themes.Resolve(o.Theme.Value);
            _look = o.Look(ShownTheme);
            _token = Guid.NewGuid().ToString("N").Substring(0, 8);
            while (Count < 2 && (Count < asked || offered > spots + Count * ShelfModel.VolumeCount))
            {
                string spot = Placer.Find();
                if (spot == null)
                {
                    if (offered > spots + Count * ShelfModel.VolumeCount)
                    {
                        AutoNote = offered + " items for " + (spots + Count * ShelfModel.VolumeCount) + " spots, but the shop has no room for another shelf";
                    }
                    break;
                }
                if (Count >= asked)
                {
                    AutoNote = offered + " items for " + (spots + Count * ShelfModel.VolumeCount) + " spots, so one more shelf came";
                }
                Build(spot);
            }
            ShelfSync.Publish(_token, ShownTheme, LastSpots);
        }

        /// <summary>A client builds the host's shelves, in the host's theme, with its own decoration settings.</summary>
        internal static void FromHost(string token, ShelfTheme theme, string[] spots)
        {
            Clear();
            _fromHost = true;
            _token = token;
            AutoNote = null;
            ShownTheme = theme;
            _look = ExtraShelvesPlugin.Options.Look(theme);
            foreach (string spot in spots)
            {
                Build(spot);
            }
        }

        /// <summary>A client leaving the shop drops what it built from the host's layout.</summary>
        internal static void ForgetClient()
        {
            if (_fromHost)
            {
                Clear();
                _fromHost = false;
            }
        }

        /// <summary>The settings of the look changed: the shelves that stand are dressed anew at once.</summary>
        internal static void LookChanged()
        {
            if (Count == 0)
            {
                return;
            }
            // The host's theme is everyone's: a client keeps it, the host takes its new choice and
            // sends it on.
            if (!_fromHost)
            {
                ShownTheme = Themes.Resolve(ExtraShelvesPlugin.Options.Theme.Value);
            }
            _look = ExtraShelvesPlugin.Options.Look(ShownTheme);
            _lit = new List<ShelfModel.Lit>();
            foreach (Stand s in Standing)
            {
                _lit.AddRange(ShelfModel.Dress(s.Root, _look));
            }
            if (!_fromHost)
            {
                ShelfSync.Publish(_token, ShownTheme, LastSpots);
            }
        }

        /// <summary>Removes the host's shelves once the shop is left, and animates the glow ten times a second.</summary>
        internal static void Tick()
        {
            if (Count == 0)
            {
                return;
            }
            // The shelves go with their level; the host's also when it leaves the shop.
            if (Standing[0].Root == null || (!_fromHost && !SemiFunc.RunIsShop()))
            {
                Clear();
                return;
            }
            if (Time.time < _nextFrame)
            {
                return;
            }
            _nextFrame = Time.time + 0.1f;
            if (_look.Animate)
            {
                ShelfModel.Animate(_lit, Time.time);
            }
        }

        private static void Build(string spot)
        {
            Vector3 at;
            Quaternion turn;
            if (!Placer.Claim(spot, out at, out turn))
            {
                return;
            }
            GameObject root = ShelfModel.Build(at, turn, Themes.PaletteOf(_look.Theme));
            _lit.AddRange(ShelfModel.Dress(root, _look));
            Standing.Add(new Stand { Root = root, Spot = spot });
            LastSpots.Add(spot);
            if (_look.Log)
            {
                ShelfEnv.Log("Extra shelf " + Count + " placed at " + spot + " (" + Themes.Title(_look.Theme) + ").");
            }
        }

        private static void Clear()
        {
            foreach (Stand s in Standing)
            {
                if (s.Root != null)
                {
                    UnityEngine.Object.Destroy(s.Root);
                }
                ShelfEnv.Removed?.Invoke(s.Spot);
            }
            Standing.Clear();
            _lit = new List<ShelfModel.Lit>();
            LastSpots = new List<string>();
        }
    }
}
