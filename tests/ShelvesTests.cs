/*
 * Checks the extra shelves a shop visit builds: how many come, how they are dressed and lit, how
 * their layout is packed into a string, and how a host shares that layout with clients. Tests
 * enter a shop, change options in O, step a frame and then count named objects on the shelves.
 * Each setting is thus shown to take effect without a new visit.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace ExtraShelves.Tests
{
    public class ShelvesTests : World
    {
        /// <summary>
        /// Joins the intensity of every light except the shelf lamps, so a changed string between
        /// frames means the glow is moving.
        /// </summary>
        private static string Glow => string.Join(" ", Object.FindObjectsOfType<Light>().Where(l => l.gameObject.name != "Shelf Lamp").Select(l => l.intensity));

        [Fact]
        public void ShopGetsADressedShelfFullOfItems()
        {
            Do("shop 1");
            Assert.Equal(1, Shelves.Count);
            Transform shelf = Object.FindObjectsOfType<Transform>().Single(t => t.name == ShelfModel.RootName);
            // One shelf holds 72 item volumes, and more than 60 of its items stand on them.
            Assert.Equal(72, shelf.gameObject.GetComponentsInChildren<ItemVolume>().Length);
            Assert.True(Object.FindObjectsOfType<ItemAttributes>().Count(a => a.volume.transform.parent.parent == shelf) > 60);
            Assert.Equal(2, OnShelves("Shelf Lamp"));
            Assert.Equal(1, OnShelves("Step"));
            Assert.Equal(1, OnShelves("Tree"));
            Do("key F3", "frames 2");
            Assert.Contains("In this shop: 1 extra shelf/shelves (" + Shelves.LastSpots[0] + ").", Screen);
            // Going to a level removes the shelves along with their item volumes.
            Do("key F3", "level", "frames 1");
            Assert.Equal(0, Shelves.Count);
            Assert.DoesNotContain(Object.FindObjectsOfType<ItemVolume>(), v => v.transform.parent.name == "Item Volumes");
        }

        [Fact]
        public void NumberOfShelvesBySettingRoomAndItems()
        {
            O.ExtraShelves.Value = 2;
            Do("shop 1");
            Assert.Equal(2, Shelves.Count);
            Assert.Null(Shelves.AutoNote);
            Do("shop 2");
            // Shop 2 has room for only one shelf, so the setting of 2 gives 1, and the note says
            // why.
            Assert.Equal(1, Shelves.Count);
            Assert.Contains("no room for another shelf", Shelves.AutoNote);

            O.ExtraShelves.Value = 1;
            // With 20 of every kind wanted, one more shelf comes than the setting of 1 asks for,
            // unless Auto shelves is off.
            foreach (ItemKind k in O.Kinds) k.InShop.Value = 20;
            Do("shop 1");
            Assert.Equal(2, Shelves.Count);
            Assert.Contains("one more shelf came", Shelves.AutoNote);
            Do("shop 2");
            Assert.Contains("no room for another shelf", Shelves.AutoNote);
            O.AutoShelves.Value = false;
            Do("shop 1");
            Assert.Equal(1, Shelves.Count);
            Assert.Null(Shelves.AutoNote);

            O.Enabled.Value = false;
            Do("shop 1");
            Assert.Equal(0, Shelves.Count);
        }

        [Fact]
        public void LookFollowsTheSettingsAtOnce()
        {
            Do("shop 1");
            O.Theme.Value = ShelfTheme.Halloween;
            Do("frames 1");
            // Halloween at the default amount puts out 4 pumpkins. Amount 1 gives 2 and amount 3
            // gives 6, which is two per step.
            Assert.Equal(4, OnShelves("Pumpkins"));
            Assert.Equal(0, OnShelves("Tree"));
            O.DecorAmount.Value = 1;
            Do("frames 1");
            Assert.Equal(2, OnShelves("Pumpkins"));
            O.DecorAmount.Value = 3;
            Do("frames 1");
            Assert.Equal(6, OnShelves("Pumpkins"));
            // Turning off the pumpkins piece removes them and leaves the one ghost.
            O.PieceEntry(Themes.Catalog.First(p => p.Key == "halloween.pumpkins")).Value = false;
            Do("frames 1");
            Assert.Equal(0, OnShelves("Pumpkins"));
            Assert.Equal(1, OnShelves("Ghost"));
            O.StepInFront.Value = false;
            Do("frames 1");
            Assert.Equal(0, OnShelves("Step"));
            O.DecorAmount.Value = 0;
            O.ShelfLights.Value = false;
            Do("frames 1");
            // With no decorations and shelf lights off, no light at all is left in the scene.
            Assert.Equal(0, OnShelves("Ghost") + OnShelves("Shelf Lamp"));
            Assert.Empty(Object.FindObjectsOfType<Light>());
        }

        [Fact]
        public void GlowAnimatesOnlyWhenAsked()
        {
            Do("shop 1");
            var seen = new HashSet<string>();
            // Ten samples taken six frames apart must show more than one glow state while
            // animating, and exactly one state once animation is off.
            for (int i = 0; i < 10; i++) { Do("frames 6"); seen.Add(Glow); }
            Assert.True(seen.Count > 1);

            O.Animate.Value = false;
            Do("frames 1");
            seen.Clear();
            for (int i = 0; i < 10; i++) { Do("frames 6"); seen.Add(Glow); }
            Assert.Single(seen);
            // At glow strength 0, no light other than the shelf lamps remains.
            O.GlowStrength.Value = 0;
            Do("frames 1");
            Assert.Equal("", Glow);
        }

        [Fact]
        public void PackAndParse()
        {
            var spots = new List<string> { "3.50:0.00:7.53:270", "-6.00:0.00:-7.53:90" };
            // Pack and Parse round-trip the token, the theme and the spot strings.
            Assert.True(Placer.Parse(Placer.Pack("ab12", ShelfTheme.Easter, spots), out string token, out ShelfTheme theme, out string[] back));
            Assert.Equal(("ab12", ShelfTheme.Easter), (token, theme));
            Assert.Equal(spots, back);
            // These are rejected: empty text, a missing spots field, a wrong prefix, an unknown
            // theme name, a theme given as a number, a spot with three parts instead of four, and
            // an empty token.
            foreach (string bad in new[] { "", "ESS1|ab12|Easter", "XYZ9|ab12|Easter|", "ESS1|ab12|Summer|", "ESS1|ab12|3|", "ESS1|ab12|Easter|1:2:3", "ESS1||Easter|" })
                Assert.False(Placer.Parse(bad, out _, out _, out _));
        }

        [Fact]
        public void HostSendsTheLayoutAndClientsBuildIt()
        {
            Do("mp host", "shop 1", "frames 20");
            // The host keeps the packed layout in the room property ESS.shelves and clears it on
            // leaving the shop.
            string packed = (string)PhotonNetwork.CurrentRoom.CustomProperties["ESS.shelves"];
            Assert.StartsWith("ESS1|", packed);
            Do("level", "frames 20");
            Assert.Null(PhotonNetwork.CurrentRoom.CustomProperties["ESS.shelves"]);

            Do("shop 1", "frames 20");
            string[] hostSpots = Shelves.LastSpots.ToArray();
            O.DecorAmount.Value = 0;
            O.Theme.Value = ShelfTheme.Halloween;
            // A client builds the host's spots. The shown theme comes from the shared layout, so
            // changing the local theme afterwards leaves it on Halloween. The local decoration
            // amount of 2 still applies and gives 4 pumpkins.
            Do("mp client", "frames 25");
            Assert.Equal(hostSpots, Shelves.LastSpots);
            Assert.Equal(ShelfTheme.Halloween, Shelves.ShownTheme);
            O.Theme.Value = ShelfTheme.Classic;
            O.DecorAmount.Value = 2;
            Do("frames 1");
            Assert.Equal(ShelfTheme.Halloween, Shelves.ShownTheme);
            Assert.Equal(4, OnShelves("Pumpkins"));
            Do("level", "frames 25");
            Assert.Equal(0, Shelves.Count);
        }
    }
}
