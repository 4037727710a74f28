using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ExtraShelves
{
    /// <summary>
    /// The order must stay: PaletteOf and the panel's style key use the number of a theme.
    /// </summary>
    internal enum ShelfTheme
    {
        Auto,
        Classic,
        Christmas,
        Halloween,
        Spring,
        Easter,
        NewYear
    }

    /// <summary>
    /// Colours of one theme's shelf. Accent is also the panel's accent, so it must stay bright
    /// enough for the dark panel background.
    /// </summary>
    internal sealed class Palette
    {
        public Color Back;
        public Color Frame;
        public Color Header;
        public Color Board;
        public Color Trim;
        public Color Strip;
        public Color Accent;
    }

    /// <summary>
    /// One decoration piece that can be switched off. Key is "theme.id"; ConfigName is the
    /// theme's title plus the piece's name, and the description ends in " (Title theme.)".
    /// </summary>
    internal sealed class Piece
    {
        public Piece(ShelfTheme theme, string id, string name, string label, string what)
        {
            Theme = theme;
            Key = theme.ToString().ToLowerInvariant() + "." + id;
            ConfigName = Themes.Title(theme) + " " + name;
            Label = label;
            Description = what + " (" + Themes.Title(theme) + " theme.)";
        }

        public ShelfTheme Theme { get; }
        public string Key { get; }
        public string ConfigName { get; }
        public string Label { get; }
        public string Description { get; }
    }

    /// <summary>
    /// Everything the shelf builder needs to dress one shelf.
    /// </summary>
    internal sealed class ShelfLook
    {
        /// <summary>
        /// Copies of each piece per decoration amount 0..3: none, a few, normal, lots.
        /// </summary>
        internal static readonly float[] Amounts = { 0f, 0.5f, 1f, 1.5f };

        public ShelfTheme Theme;
        public float Amount;
        public float Glow;
        public bool Lamps;
        public bool Animate;
        public bool Log;
        public bool Step;
        public Func<Piece, bool> PieceOn;
    }

    internal static class Themes
    {
        /// <summary>
        /// Current time for the locks and Resolve. Tests replace it.
        /// </summary>
        internal static Func<DateTime> Clock = () => DateTime.Now;

        /// <summary>
        /// Every decoration piece, grouped by theme: what SettingsPanel.Figures draws for each.
        /// </summary>
        internal static readonly IReadOnlyList<Piece> Catalog = Array.AsReadOnly(new[]
        {
            new Piece(ShelfTheme.Classic, "sign", "Neon Sign", "Neon sign", "A dark sign with two neon bars between two rows of warm bulbs, above the middle."),
            new Piece(ShelfTheme.Classic, "rings", "Neon Rings", "Neon rings", "Two round neon rings, one on each side of the sign."),
            new Piece(ShelfTheme.Classic, "figures", "Figures", "Figures", "Four little figures standing on the top."),
            new Piece(ShelfTheme.Classic, "lavalamp", "Lava Lamp", "Lava lamp", "A red lava lamp with a softly glowing glass."),
            new Piece(ShelfTheme.Classic, "plant", "Potted Plant", "Plant", "A small potted plant at the end of the top."),
            new Piece(ShelfTheme.Christmas, "tree", "Tree", "Tree", "A small fir tree with a glowing star, in the middle of the top."),
            new Piece(ShelfTheme.Christmas, "snowmen", "Snowmen", "Snowmen", "Two snowmen with black hats, one on each side."),
            new Piece(ShelfTheme.Christmas, "presents", "Presents", "Presents", "Wrapped presents next to the tree."),
            new Piece(ShelfTheme.Christmas, "globes", "Snow Globes", "Snow globes", "Two snow globes on wooden stands."),
            new Piece(ShelfTheme.Christmas, "lights", "Light Chain", "Light chain", "A chain of red and gold bulbs along the front of the top."),
            new Piece(ShelfTheme.Halloween, "pumpkins", "Pumpkins", "Pumpkins", "Carved pumpkins with a candle inside."),
            new Piece(ShelfTheme.Halloween, "ghost", "Ghost", "Ghost", "A pale ghost in the middle of the top."),
            new Piece(ShelfTheme.Halloween, "spiders", "Spiders", "Spiders", "Black spiders hanging on threads below the top."),
            new Piece(ShelfTheme.Spring, "flowers", "Flower Boxes", "Flower boxes", "Long wooden boxes full of colourful flowers."),
            new Piece(ShelfTheme.Spring, "birdhouse", "Birdhouse", "Birdhouse", "A little blue birdhouse with a red roof, in the middle of the top."),
            new Piece(ShelfTheme.Easter, "bunny", "Bunny", "Bunny", "A white bunny with long ears, in the middle of the top."),
            new Piece(ShelfTheme.Easter, "baskets", "Egg Baskets", "Egg baskets", "Baskets filled with coloured eggs."),
            new Piece(ShelfTheme.Easter, "eggs", "Painted Eggs", "Painted eggs", "Big painted eggs with a white band."),
            new Piece(ShelfTheme.Easter, "chicks", "Chicks", "Chicks", "Small yellow chicks."),
            new Piece(ShelfTheme.NewYear, "banner", "Banner", "Banner", "A glowing gold banner above the middle."),
            new Piece(ShelfTheme.NewYear, "discoballs", "Disco Balls", "Disco balls", "Two silver disco balls, one on each side."),
            new Piece(ShelfTheme.NewYear, "fireworks", "Fireworks", "Fireworks", "Pulsing bursts of fireworks above the top."),
            new Piece(ShelfTheme.NewYear, "champagne", "Champagne", "Champagne", "Champagne bottles at both ends of the top."),
        });

        /// <summary>
        /// Indexed by the enum value; Auto shares Classic's palette.
        /// </summary>
        private static readonly Palette[] Palettes =
        {
            null, // Auto: PaletteOf gives Classic
            Make(C(0.16f, 0.10f, 0.07f), C(0.09f, 0.06f, 0.045f), C(0.05f, 0.05f, 0.08f), C(0.36f, 0.23f, 0.14f), C(0.22f, 0.14f, 0.09f), C(1f, 0.25f, 0.65f), C(0.25f, 0.85f, 1f)),
            Make(C(0.07f, 0.22f, 0.12f), C(0.45f, 0.06f, 0.07f), C(0.62f, 0.08f, 0.10f), C(0.55f, 0.36f, 0.20f), C(0.85f, 0.68f, 0.25f), C(1f, 0.82f, 0.35f), C(0.95f, 0.33f, 0.30f)),
            Make(C(0.06f, 0.05f, 0.07f), C(0.22f, 0.10f, 0.30f), C(0.12f, 0.06f, 0.16f), C(0.20f, 0.16f, 0.14f), C(0.95f, 0.45f, 0.05f), C(0.62f, 0.30f, 0.85f), C(1f, 0.55f, 0.12f)),
            Make(C(0.78f, 0.90f, 0.70f), C(0.45f, 0.68f, 0.38f), C(0.96f, 0.76f, 0.84f), C(0.93f, 0.88f, 0.78f), C(0.60f, 0.80f, 0.50f), C(0.98f, 0.60f, 0.75f), C(0.55f, 0.88f, 0.48f)),
            Make(C(0.98f, 0.95f, 0.80f), C(0.76f, 0.68f, 0.90f), C(0.98f, 0.80f, 0.86f), C(0.80f, 0.93f, 0.84f), C(0.72f, 0.85f, 1f), C(1f, 0.90f, 0.50f), C(0.86f, 0.62f, 0.96f)),
            Make(C(0.04f, 0.04f, 0.06f), C(0.62f, 0.64f, 0.70f), C(0.08f, 0.07f, 0.05f), C(0.16f, 0.16f, 0.19f), C(0.95f, 0.76f, 0.30f), C(0.85f, 0.87f, 0.92f), C(1f, 0.80f, 0.32f)),
        };

        internal static string Title(ShelfTheme t)
        {
            return t == ShelfTheme.NewYear ? "New Year" : t.ToString();
        }

        /// <summary>
        /// The season of a date; only the date part counts. Easter wins over Spring.
        /// </summary>
        internal static ShelfTheme ByDate(DateTime date)
        {
            DateTime d = date.Date;
            int m = d.Month, day = d.Day;
            if (m == 10 || (m == 11 && day <= 2))
            {
                return ShelfTheme.Halloween;
            }
            if (m == 12)
            {
                return day <= 26 ? ShelfTheme.Christmas : ShelfTheme.NewYear;
            }
            if (m == 1 && day <= 6)
            {
                return ShelfTheme.NewYear;
            }
            DateTime easter = EasterSunday(d.Year);
            if (d >= easter.AddDays(-7) && d <= easter.AddDays(1))
            {
                return ShelfTheme.Easter;
            }
            if (d >= new DateTime(d.Year, 3, 20) && d <= new DateTime(d.Year, 6, 20))
            {
                return ShelfTheme.Spring;
            }
            return ShelfTheme.Classic;
        }

        internal static bool IsOpen(ShelfTheme t)
        {
            return OpensOn(t, Clock()) == null;
        }

        /// <summary>
        /// Null while the theme can be chosen; otherwise when it opens.
        /// </summary>
        internal static string LockText(ShelfTheme t)
        {
            DateTime? at = OpensOn(t, Clock());
            if (at == null)
            {
                return null;
            }
            return Title(t) + " is locked until " + at.Value.ToString("d MMM yyyy", CultureInfo.InvariantCulture) + " (opens at 00:00).";
        }

        /// <summary>
        /// Auto, a locked theme and an unknown value all give the theme of today's date.
        /// </summary>
        internal static ShelfTheme Resolve(ShelfTheme t)
        {
            DateTime now = Clock();
            if (t <= ShelfTheme.Auto || t > ShelfTheme.NewYear || OpensOn(t, now) != null)
            {
                return ByDate(now);
            }
            return t;
        }

        internal static Palette PaletteOf(ShelfTheme t)
        {
            int i = (int)t;
            return i > 0 && i < Palettes.Length ? Palettes[i] : Palettes[(int)ShelfTheme.Classic];
        }

        /// <summary>
        /// Easter Sunday by the Gregorian computus (Meeus/Jones/Butcher).
        /// </summary>
        internal static DateTime EasterSunday(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100;
            int h = (19 * a + b - b / 4 - (b - (b + 8) / 25 + 1) / 3 + 15) % 30;
            int l = (32 + 2 * (b % 4) + 2 * (c / 4) - h - c % 4) % 7;
            int n = h + l - 7 * ((a + 11 * h + 22 * l) / 451) + 114;
            return new DateTime(year, n / 31, n % 31 + 1);
        }

        /// <summary>
        /// The day a locked theme opens next, or null while it is open. Themes without a season
        /// lock never lock. Windows: New Year 1 Dec - 10 Jan, Spring 1 Feb - 20 Jun, Easter 1 Mar
        /// - Easter Monday.
        /// </summary>
        private static DateTime? OpensOn(ShelfTheme t, DateTime now)
        {
            DateTime d = now.Date;
            int y = d.Year;
            switch (t)
            {
                case ShelfTheme.NewYear:
                    return d.Month == 12 || d <= new DateTime(y, 1, 10) ? (DateTime?)null : new DateTime(y, 12, 1);
                case ShelfTheme.Spring:
                    return Window(d, new DateTime(y, 2, 1), new DateTime(y, 6, 20));
                case ShelfTheme.Easter:
                    return Window(d, new DateTime(y, 3, 1), EasterSunday(y).AddDays(1));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Null inside [open, last]; before it, open; after it, the same day next year.
        /// </summary>
        private static DateTime? Window(DateTime d, DateTime open, DateTime last)
        {
            if (d < open)
            {
                return open;
            }
            return d <= last ? (DateTime?)null : open.AddYears(1);
        }

        private static Color C(float r, float g, float b)
        {
            return new Color(r, g, b, 1f);
        }

        private static Palette Make(Color back, Color frame, Color header, Color board, Color trim, Color strip, Color accent)
        {
            return new Palette { Back = back, Frame = frame, Header = header, Board = board, Trim = trim, Strip = strip, Accent = accent };
        }
    }
}
