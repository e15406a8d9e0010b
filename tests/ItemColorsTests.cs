using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

namespace Tests
{
    [Collection("host")]
    public class ItemColorsTests : HostTests
    {
        private const string Colors = "MixAndMatchCosmetics_ItemColors.txt";
        private const string Key = "MAMC.itemColors";

        public ItemColorsTests(HostFixture fixture) : base(fixture) { }

        [Fact]
        public void ItemColors_ItemPickerRecolorsOneItemAndTabPickerDropsThem()
        {
            var page = new MenuElementCosmeticButton { cosmeticAsset = Item("Cap") }.ChangeColorButton();
            Game.CosmeticColorSet(page.colorKey, 3);
            Assert.Equal(0, Game.colorsEquipped[0]);
            Assert.Contains("Cap=3", Lines(Colors));
            Assert.Equal(3, ColorOf(Menu, "Cap"));
            Assert.Equal(3, ColorOf(SemiFunc.PlayerGetLocal().playerCosmetics, "Cap"));
            Assert.Equal(3, page.SelectedColorIDGet());
            page.OnDestroy();

            PickTabColor(CosmeticType.Hat, 2);
            Assert.Equal(2, Game.colorsEquipped[0]);
            Assert.DoesNotContain(Lines(Colors), l => l.StartsWith("Cap="));
            Assert.Equal(2, ColorOf(Menu, "Cap"));

            // Worn items keep their tab's colour as their own when another joins the tab; Monocle can't be tinted.
            Game.CosmeticEquip(Item("Monocle"), false);
            Game.CosmeticEquip(Item("Beanie"), false);
            Game.CosmeticEquip(Item("Mask"), false);
            Assert.Equal(new[] { "Cap=2", "Visor=1" }, Lines(Colors));
        }

        [Fact]
        public void ItemColors_PickerShowsItemColorOnlyForItsTabAndClosingEndsTheEdit()
        {
            PickItemColor("Visor", 0);
            var page = new MenuElementCosmeticButton { cosmeticAsset = Item("Visor") }.ChangeColorButton();
            Assert.Equal(0, page.SelectedColorIDGet());
            Assert.Equal(2, new MenuPageColor { colorKey = 2 }.SelectedColorIDGet());
            page.OnDestroy();

            // The game's own colour change after the picker closed goes to the tab.
            Game.CosmeticColorSet(1, 3);
            Assert.Equal(3, Game.colorsEquipped[1]);
            Assert.DoesNotContain(Lines(Colors), l => l.StartsWith("Visor="));
        }

        [Fact]
        public void ItemColors_FileReadBackAtStartSkippingBadLines()
        {
            Assert.Equal(3, Fixture.VisorColorAtStart);
            Assert.Equal(0, Fixture.CapColorAtStart);
        }

        [Fact]
        public void ItemColors_ReachOtherPlayersThroughPhoton()
        {
            PickItemColor("Cap", 3);
            PhotonNetwork.JoinRoom("room");
            Assert.Equal(3, Published(PhotonNetwork.LocalPlayer)[0]);
            PickItemColor("Cap", 1);
            Assert.Equal(1, Published(PhotonNetwork.LocalPlayer)[0]);

            var remote = Dressed(new Player());
            var silent = Dressed(new Player());
            // an unpaired trailing entry is ignored
            remote.photonView.Owner.SetCustomProperties(new Hashtable { { Key, new[] { 0, 2, 3 } } });
            Assert.Equal(2, ColorOf(remote.playerCosmetics, "Cap"));
            Assert.Equal(2, ColorOf(remote.playerDeathHead.playerCosmetics, "Cap"));
            Assert.Equal(1, ColorOf(remote.playerCosmetics, "Visor"));
            Assert.Equal(0, ColorOf(silent.playerCosmetics, "Cap"));
        }

        private static Dictionary<int, int> Published(Player player)
        {
            var flat = (int[])player.CustomProperties[Key];
            return Enumerable.Range(0, flat.Length / 2).ToDictionary(i => flat[2 * i], i => flat[2 * i + 1]);
        }

        private PlayerAvatar Dressed(Player owner)
        {
            var avatar = Example.Host.Avatar(owner, false);
            SemiFunc.playerList.Add(avatar);
            avatar.playerCosmetics.SetupCosmeticsLogic(new List<int> { 0, 3 }, new[] { 0, 1, 2 });
            avatar.playerDeathHead.playerCosmetics.SetupCosmeticsLogic(new List<int> { 0, 3 }, new[] { 0, 1, 2 });
            return avatar;
        }

        [Fact]
        public void PresetColors_SavedPutOnComparedAndPreviewed()
        {
            var preset = new MenuElementCosmeticPreset { presetIndex = 1 };
            PickItemColor("Cap", 3);
            Game.CosmeticPresetSet(1, Game.cosmeticEquipped, Game.colorsEquipped);
            Assert.Equal(new[] { "1|Cap=3" }, Lines("MixAndMatchCosmetics_PresetColors.txt"));

            PickItemColor("Cap", 1);
            PickItemColor("Visor", 2);
            Assert.False(preset.IsEquipped());

            preset.menuButton.hovering = true;
            preset.Update();
            Assert.Equal((3, 1), (ColorOf(Menu, "Cap"), ColorOf(Menu, "Visor")));
            preset.menuButton.hovering = false;
            preset.Update();
            Assert.Equal((1, 2), (ColorOf(Menu, "Cap"), ColorOf(Menu, "Visor")));
            preset.menuButton.hovering = true;
            preset.Update();
            preset.OnDisable();
            Game.CosmeticPlayerUpdateLocal(true, false);
            Assert.Equal((1, 2), (ColorOf(Menu, "Cap"), ColorOf(Menu, "Visor")));

            // Visor has no colour in the preset, so it follows the tab again.
            preset.TogglePreset();
            Assert.Equal((3, 1), (ColorOf(Menu, "Cap"), ColorOf(Menu, "Visor")));
            Assert.True(preset.IsEquipped());

            Game.CosmeticPresetSet(1, new List<int>(), Game.colorsEquipped);
            Assert.Empty(Lines("MixAndMatchCosmetics_PresetColors.txt"));
        }
    }
}
