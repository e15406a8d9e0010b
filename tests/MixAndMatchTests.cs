using Xunit;

namespace Tests
{
    [Collection("host")]
    public class MixAndMatchTests : HostTests
    {
        public MixAndMatchTests(HostFixture fixture) : base(fixture) { }

        [Fact]
        public void Mix_StacksTabsStripsMeshSwitchTabAndSwitchesOff()
        {
            var mix = Setting("Enable mix and match");
            Game.CosmeticEquip(Item("Beanie"), false);
            Assert.Equal(new[] { "Cap", "Visor", "Vest", "Beanie" }, Worn());

            // Worn together from an earlier stack: the mesh-switch tab takes off every other item.
            Game.cosmeticEquipped.Add(IndexOf("Armour"));
            Game.CosmeticEquip(Item("Cape"), false);
            Assert.Equal(new[] { "Cap", "Visor", "Beanie", "Cape" }, Worn());

            // Put on without a redress: switching off redresses.
            Game.cosmeticEquipped.Add(IndexOf("Mask"));
            try
            {
                mix.Value = false;
                Assert.NotEqual(-1, ColorOf(Menu, "Mask"));
                Assert.False(Game.cosmeticTypeAssets[0].canEquipMultiple);
                Game.CosmeticEquip(Item("Crown"), false);
                Assert.Equal(new[] { "Visor", "Cape", "Mask", "Crown" }, Worn());
            }
            finally { mix.Value = true; }
            Assert.True(Game.cosmeticTypeAssets[0].canEquipMultiple);
        }

        [Fact]
        public void Mix_MeshSwitchTabThatCouldStackKeepsStacking()
        {
            var game = Example.Host.BuildCatalogue();
            game.cosmeticTypeAssets[2].canEquipMultiple = true;
            game.Start();
            game.CosmeticEquip(game.cosmeticAssets[7], false);
            Assert.Equal(new[] { 0, 3, 6, 7 }, game.cosmeticEquipped);
        }
    }
}
