using System.IO;
using Xunit;

namespace Tests
{
    [Collection("host")]
    public class UnlockAllTests : HostTests
    {
        private const string Snapshot = "MixAndMatchCosmetics_UnlockSnapshot.txt";

        public UnlockAllTests(HostFixture fixture) : base(fixture) { }

        [Fact]
        public void UnlockAll_UnlocksEverythingThenRollsBackExactly()
        {
            var unlockAll = Setting("Unlock all cosmetics");
            try
            {
                unlockAll.Value = true;
                Assert.Equal(new[] { "Beanie", "Cap", "Cape", "Vest", "Visor" }, Lines(Snapshot));
                // all but Crown, which has no valid prefab, unlocked and saved
                Assert.Equal(new[] { 0, 1, 3, 6, 7, 4, 5, 8 }, Game.cosmeticUnlocks);
                Assert.Equal(8, Lines("save.txt").Length);
                // the catalogue reads only the real unlocks as unlocked, and the list is back afterwards
                Assert.Equal(new[] { "Crown", "Monocle", "Mask", "Armour" },
                    CosmeticTokenUI.instance.lockedCosmetics.ConvertAll(a => a.name));
                Assert.Equal(8, Game.cosmeticUnlocks.Count);

                Game.CosmeticUnlock(Item("Mask"));
                Assert.Contains("Mask", Lines(Snapshot));
                Game.CosmeticEquip(Item("Monocle"), false);
            }
            finally { unlockAll.Value = false; }

            Assert.Equal(new[] { 0, 1, 3, 5, 6, 7 }, Game.cosmeticUnlocks);
            Assert.Equal(new[] { "Cap", "Visor", "Vest" }, Worn());
            Assert.DoesNotContain(Menu.playerMaterials, m => m.cosmetic.cosmeticAsset.name == "Monocle");
            Assert.False(File.Exists(PathOf(Snapshot)));
            Assert.True(Game.CosmeticLockedGet(Item("Monocle")));
        }

        [Fact]
        public void UnlockAll_SnapshotLeftFromEarlierRunRollsBackAtStart()
        {
            Assert.Equal(new[] { "Cap", "Beanie", "Visor" }, Fixture.UnlocksAtStart);
            Assert.Equal(new[] { "Cap", "Visor" }, Fixture.WornAtStart);
            Assert.False(Fixture.SnapshotLeftAtStart);
        }
    }
}
