/*
 * Drives the settings panel through scripted input and checks what it shows and what it writes to
 * the config. Each test opens the panel with its key and steps frames so that it has drawn. It
 * then clicks labels or screen points and reads back three things: the drawn text, the option
 * values in O and the saved config text. Host.Start restarts the plugin, which shows which values
 * last past a restart.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace ExtraShelves.Tests
{
    public class PanelTests : World
    {
        /// <summary>
        /// True while the panel's title is among the drawn texts, so it tells whether the panel is
        /// open.
        /// </summary>
        private static bool Open => Screen.Contains("EXTRA SHOP SHELVES");

        [Fact]
        public void StartLogsAndWritesEveryEntry()
        {
            Assert.Contains("EXTRA SHOP SHELVES 1.0.0 loaded. Panel key: F3.", Log.ToString());
            foreach (string section in new[] { "[1. Shop]", "[2. Items In Shop]", "[3. Purchase Limits]", "[4. Decorations]", "[Z.Settings Panel]" })
                Assert.Contains(section, Cfg);
            // Every bound config entry must appear as a line that starts with its key, so no entry
            // is left out of the written file.
            foreach (var kv in ExtraShelvesPlugin.Self.Config)
                Assert.Contains("\n" + kv.Key.Key + " = ", Cfg);
        }

        [Fact]
        public void KeyOpensAndClosesAndHoldsThePlayerBack()
        {
            // Two frames are stepped after the key so the panel has drawn before its text is read.
            Do("key F3", "frames 2");
            foreach (string text in new[] { "v1.0.0", "F3 = close", "Shop & shelves", "Decorations", "Items in shop", "Purchase limits", "Shop rules", "This panel", "-   NOW", "-   SHELVES" })
                Assert.Contains(text, Screen);
            // While the panel is open, the cursor is freed and unlocked and player input is held
            // back by a timer of at least 0.1 seconds.
            Assert.True(Cursor.visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(PlayerController.instance.InputDisableTimer >= 0.1f);
            Do("click 1500 1000");
            Assert.True(SemiFunc.UIMouseHover());
            Do("click 700 110");
            Assert.False(SemiFunc.UIMouseHover());

            Do("key F3", "frames 1");
            Assert.False(Open);
            // The panel is opened again only to check that its X button closes it as well as the
            // key does.
            Do("key F3", "frames 1");
            Click("X");
            Assert.False(Open);
        }

        [Fact]
        public void ThemeChipsAndDecorationSwitches()
        {
            Do("key F3", "frames 2");
            // Auto shows the theme it resolves to, together with the reason.
            Assert.Contains("Theme: Christmas (Auto: by today's date)", Screen);
            Click("Spring");
            // Spring is locked, so clicking its chip only shows when it opens and leaves the theme
            // on Auto. Halloween is open and is taken at once.
            Assert.Contains("Spring is locked until 1 Feb 2027 (opens at 00:00).", Screen);
            Assert.Equal(ShelfTheme.Auto, O.Theme.Value);
            Click("Halloween");
            Assert.Equal(ShelfTheme.Halloween, O.Theme.Value);

            Click("Decorations");
            Assert.Contains("A dark sign with two neon bars between two rows of warm bulbs, above the middle.", Screen);
            Assert.DoesNotContain("(Classic theme.)", Screen);
            Click("Neon sign");
            // The Neon sign switch belongs to the first catalog piece, whose description is on
            // screen, and clicking it turns that piece off.
            Assert.False(O.PieceEntry(Themes.Catalog[0]).Value);
        }

        [Fact]
        public void PageIsRememberedAfterRestart()
        {
            Do("key F3", "frames 2");
            Click("Decorations");
            Assert.Contains("-   ALL THEMES", Screen);
            // The panel is closed before the restart, and the page chosen before it comes back
            // when the panel opens again.
            Do("key F3");
            Host.Start();
            Do("key F3", "frames 2");
            Assert.Contains("-   ALL THEMES", Screen);
        }

        [Fact]
        public void SwitchesAndNumbersAreSetSavedAndReset()
        {
            Do("key F3", "frames 2");
            Click("Mod enabled");
            Assert.False(O.Enabled.Value);

            // The value box of "Extra shelves": a typed number takes the old one's place and is clamped,
            // text keeps the value, Escape cancels.
            Click("1");
            // Typing 0 replaces the shown 1, and Return takes it.
            Do("type 0", "key Return", "frames 1");
            Assert.Equal(0, O.ExtraShelves.Value);
            Click("0");
            // 5 lies above the range and is clamped to 2.
            Do("type 5", "key Return");
            Assert.Equal(2, O.ExtraShelves.Value);
            Click("2");
            Do("type x", "key Return", "frames 1");
            Assert.Equal(2, O.ExtraShelves.Value);
            Click("2");
            Do("type 0", "key Escape", "frames 1");
            Assert.Equal(2, O.ExtraShelves.Value);
            // A click on the page list, which uses the press before the field sees it, takes the number too.
            Click("2");
            Do("type 0", "frames 1");
            Click("Items in shop");
            Assert.Equal(0, O.ExtraShelves.Value);
            Click("Shop & shelves");

            // The config text is checked only after 60 frames, by which time both changes have
            // been written.
            Do("frames 60");
            Assert.Contains("Extra Shelves = 0", Cfg);
            Assert.Contains("Enabled = false", Cfg);
            // This Reset brings Extra shelves back to its default of 1. Enabled stays off, as the
            // check after the restart shows.
            Click("Reset");
            Assert.Equal(1, O.ExtraShelves.Value);

            Click("Shop rules");
            Click("Fill every spot");
            Assert.False(O.FillEverySpot.Value);
            // Reset this page brings back the Shop rules defaults, so Fill every spot is on again.
            Click("Reset this page");
            Assert.True(O.FillEverySpot.Value);
            Do("key F3");
            Host.Start();
            Assert.False(O.Enabled.Value);
        }

        [Fact]
        public void SliderDragSetsTheValue()
        {
            Do("key F3", "frames 2");
            Click("Items in shop");
            // From the knob track of the first row (Upgrades, -1..50) to past its right end.
            Rect box = GUIUtility.drawnTexts.First(d => d.text == "10").rect;
            Do(System.FormattableString.Invariant($"drag {box.x - 40} {box.center.y} {box.x} {box.center.y}"));
            Assert.Equal(50, O.Kinds[0].InShop.Value);
        }

        [Fact]
        public void ResetAllAsksTwiceAndKeepsThePanelState()
        {
            // A taller window is set first, and Reset all must leave it as it is, because panel
            // state is not part of the reset.
            O.PanelH.Value = 1000f;
            O.Theme.Value = ShelfTheme.Halloween;
            Do("key F3", "frames 2");
            Click("This panel");
            Assert.Equal(0.96f, O.PanelOpacity.Value);   // shown, not moved onto the slider's steps
            // The first click only arms the reset. Nothing changes until the relabelled button is
            // clicked a second time.
            Click("Reset all settings");
            Assert.Equal(ShelfTheme.Halloween, O.Theme.Value);
            Click("Click again to confirm");
            Assert.Equal(ShelfTheme.Auto, O.Theme.Value);
            Assert.Equal(1000f, O.PanelH.Value);
        }

        [Fact]
        public void NewPanelKey()
        {
            O.PanelH.Value = 1000f;
            Do("key F3", "frames 2");
            Click("This panel");
            // Clicking the key button waits for a new key. Pressing F3 at that point keeps the key
            // on F3 and leaves the panel open.
            Click("F3");
            Do("key F3", "frames 1");
            Assert.True(Open);
            Click("F3");
            // After Numlock is taken, F3 no longer closes the panel.
            Do("key Numlock", "frames 1");
            Assert.Contains("Panel key: Numlock", Screen);
            Do("key F3", "frames 1");
            Assert.True(Open);
            Click("Numlock");
            // Escape while the button waits for a key cancels the wait, so the key stays Numlock,
            // which now closes the panel.
            Do("key Escape", "frames 1");
            Assert.Equal(KeyCode.Numlock, O.PanelKey.Value);
            Do("key Numlock", "frames 1");
            Assert.False(Open);
        }

        [Fact]
        public void CardsFoldMoveAndComeBack()
        {
            Do("key F3", "frames 2");
            Click("-   NOW");
            Assert.Contains("+   NOW", Screen);
            // Folded cards are saved as page/card names, here Shop/Now.
            Assert.Equal("Shop/Now", O.CardsFolded.Value);
            Click("+   NOW");
            // Dragging the lower card header up to the top puts Shelves before Now in the saved
            // order for the Shop page.
            Do("drag 400 475 400 40", "frames 20");
            Assert.StartsWith("Shop:Shelves|Now", O.CardOrder.Value);

            // With cards locked, the same kind of drag leaves the order as it was.
            O.CardsLocked.Value = true;
            Do("drag 400 163 400 700", "frames 20");
            Assert.StartsWith("Shop:Shelves|Now", O.CardOrder.Value);
            Do("key F3");
            O.PanelH.Value = 1000f;
            Do("key F3", "frames 2");
            Click("This panel");
            Click("Reset card order");
            // Reset card order clears the saved order to an empty string.
            Assert.Equal("", O.CardOrder.Value);
        }

        [Fact]
        public void WindowMovesResizesAndScales()
        {
            // The window starts at 70,70 with size 980x680. The title drag moves it by 100,50 to
            // 170,120. The second drag starts at 1136,786, just inside the lower right corner at
            // 1150,800, and grows the window by 100 each way to 1080x780.
            Do("key F3", "frames 2", "drag 500 100 600 150", "drag 1136 786 1236 886", "key F3");
            Assert.Equal(new[] { 170f, 120f, 1080f, 780f }, new[] { O.PanelX.Value, O.PanelY.Value, O.PanelW.Value, O.PanelH.Value });

            // Locking the window makes the resize drag change nothing.
            O.WindowLocked.Value = true;
            Do("key F3", "frames 2", "drag 1236 886 1336 986", "key F3");
            Assert.Equal(1080f, O.PanelW.Value);

            Do("key F3", "frames 2");
            Click("This panel");
            // Default window puts the position and size back to 70,70 and 980x680.
            Click("Default window");
            Do("key F3");
            Assert.Equal(new[] { 70f, 70f, 980f, 680f }, new[] { O.PanelX.Value, O.PanelY.Value, O.PanelW.Value, O.PanelH.Value });

            // At scale 1.5 the title label is drawn 540 wide, within one unit.
            O.PanelScale.Value = 1.5f;
            Do("key F3", "frames 2");
            Assert.Equal(540f, GUIUtility.drawnTexts.First(d => d.text == "EXTRA SHOP SHELVES").rect.width, 1);
        }
    }
}
