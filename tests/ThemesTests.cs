/*
 * Checks the date rules of the seasonal themes: which theme a day gets, when a locked theme opens
 * and what a chosen theme resolves to. It also checks that the decoration catalog has no repeated
 * keys or config names. Theme names are parsed from strings, and At swaps the clock that Themes
 * reads so each case runs at a fixed time.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace ExtraShelves.Tests
{
    // Themes are passed by name: public test methods cannot take the internal enum.
    public class ThemesTests
    {
        /// <summary>
        /// Invariant culture makes the day strings parse the same way on every machine.
        /// </summary>
        private static DateTime D(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);
        private static ShelfTheme T(string s) => Enum.Parse<ShelfTheme>(s);

        // Runs the check at the given time and restores Themes.Clock.
        private static void At(string now, Action check)
        {
            Func<DateTime> old = Themes.Clock;
            Themes.Clock = () => D(now);
            // The finally block restores the clock even when an assertion throws, so later tests
            // see the real time.
            try { check(); }
            finally { Themes.Clock = old; }
        }

        /// <summary>
        /// Each pair is the last day of one theme and the first day of the next. Easter moves with
        /// the year, so it is checked in more than one year.
        /// </summary>
        [Theory]
        [InlineData("2025-09-30", "Classic"), InlineData("2025-10-01", "Halloween")]
        [InlineData("2025-11-02", "Halloween"), InlineData("2025-11-03", "Classic")]
        [InlineData("2025-11-30", "Classic"), InlineData("2025-12-01", "Christmas")]
        [InlineData("2025-12-26", "Christmas"), InlineData("2025-12-27", "NewYear")]
        [InlineData("2025-12-31", "NewYear"), InlineData("2026-01-01", "NewYear")]
        [InlineData("2026-01-06", "NewYear"), InlineData("2026-01-07", "Classic")]
        [InlineData("2025-03-19", "Classic"), InlineData("2025-03-20", "Spring")]
        [InlineData("2025-06-20", "Spring"), InlineData("2025-06-21", "Classic")]
        [InlineData("2025-04-12", "Spring"), InlineData("2025-04-13", "Easter")] // Easter 20 Apr
        [InlineData("2025-04-21", "Easter"), InlineData("2025-04-22", "Spring")]
        [InlineData("2027-03-20", "Spring"), InlineData("2027-03-21", "Easter")] // Easter 28 Mar
        [InlineData("2027-03-29", "Easter"), InlineData("2027-03-30", "Spring")]
        [InlineData("2008-03-15", "Classic"), InlineData("2008-03-16", "Easter")] // before spring
        public void ByDate_SeasonEdges(string day, string theme)
        {
            // Only the date part counts.
            Assert.Equal(T(theme), Themes.ByDate(D(day)));
            // The last tick of a day must give the same theme as that day's midnight.
            Assert.Equal(T(theme), Themes.ByDate(D(day).AddDays(1).AddTicks(-1)));
        }

        [Theory]
        [InlineData("Spring", "2025-01-31 23:59:59", "1 Feb 2025"), InlineData("Spring", "2025-02-01", null)]
        [InlineData("Spring", "2025-06-20 23:59:59", null), InlineData("Spring", "2025-06-21", "1 Feb 2026")]
        [InlineData("NewYear", "2025-11-30 23:59:59", "1 Dec 2025"), InlineData("NewYear", "2025-12-01", null)]
        [InlineData("NewYear", "2026-01-10 23:59:59", null), InlineData("NewYear", "2026-01-11", "1 Dec 2026")]
        [InlineData("Easter", "2025-02-28 23:59:59", "1 Mar 2025"), InlineData("Easter", "2025-03-01", null)]
        [InlineData("Easter", "2025-04-21 23:59:59", null), InlineData("Easter", "2025-04-22", "1 Mar 2026")]
        [InlineData("Easter", "2027-03-29 23:59:59", null), InlineData("Easter", "2027-03-30", "1 Mar 2028")]
        [InlineData("Auto", "2025-07-01", null), InlineData("Halloween", "2025-07-01", null)]
        public void Locks_OpenOnTheirDate(string theme, string now, string opens)
        {
            At(now, () =>
            {
                // An open theme has no lock text.
                Assert.Equal(opens == null, Themes.IsOpen(T(theme)));
                if (opens == null) Assert.Null(Themes.LockText(T(theme)));
                else Assert.Contains(opens, Themes.LockText(T(theme)));
            });
        }

        [Theory]
        [InlineData("2025-07-01", "Spring", "Classic"), InlineData("2025-07-01", "Christmas", "Christmas")]
        [InlineData("2025-04-15", "Auto", "Easter"), InlineData("2025-04-15", "Spring", "Spring")]
        [InlineData("2025-12-05", "Easter", "Christmas"), InlineData("2025-12-05", "NewYear", "NewYear")]
        public void Resolve_LockedGivesDateTheme(string now, string chosen, string expected)
        {
            At(now, () => Assert.Equal(T(expected), Themes.Resolve(T(chosen))));
        }

        [Fact]
        public void Catalog_KeysAndConfigNamesUnique()
        {
            // The three fixed option names are added to the list because catalog pieces must not
            // reuse them either.
            var names = Themes.Catalog.Select(p => p.ConfigName)
                .Concat(new[] { "Decoration Amount", "Glow Strength", "Animate" }).ToList();
            Assert.Equal(names.Count, names.Distinct().Count());
            Assert.Equal(Themes.Catalog.Count, Themes.Catalog.Select(p => p.Key).Distinct().Count());
        }
    }
}
