using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Example;
using MixAndMatchCosmetics;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Loads the plug-in once for the whole run, as the example does, into a folder of this run's own, after leaving
    /// the files of an earlier run there: an unlock snapshot (the setting is off now) and item colours, some lines
    /// unreadable. What the start did with them is recorded here, since later tests change it.
    /// </summary>
    public class HostFixture
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly Plugin Plugin;
        public readonly bool[] StackingAtLoad;
        public readonly string[] UnlocksAtStart, WornAtStart;
        public readonly int CapColorAtStart, VisorColorAtStart;
        public readonly bool SnapshotLeftAtStart;

        public HostFixture()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory("MixAndMatchCosmetics-tests").FullName;
            File.WriteAllLines(HostTests.PathOf("MixAndMatchCosmetics_UnlockSnapshot.txt"), new[] { "Cap", "", "Beanie", "Visor" });
            File.WriteAllLines(HostTests.PathOf("MixAndMatchCosmetics_ItemColors.txt"), new[] { "", "=2", "Cap=x", "Visor=3" });
            Console.SetOut(Log);

            var mm = Host.BuildCatalogue();
            // everything unlocked by the earlier run, which never rolled back
            mm.cosmeticUnlocks = Enumerable.Range(0, mm.cosmeticAssets.Count).ToList();
            Plugin = Host.LoadPlugin();
            StackingAtLoad = mm.cosmeticTypeAssets.Select(t => t.canEquipMultiple).ToArray();
            mm.Start();

            UnlocksAtStart = mm.cosmeticUnlocks.Select(i => mm.cosmeticAssets[i].name).ToArray();
            WornAtStart = mm.cosmeticEquipped.Select(i => mm.cosmeticAssets[i].name).ToArray();
            CapColorAtStart = HostTests.ColorOf(HostTests.Menu, "Cap");
            VisorColorAtStart = HostTests.ColorOf(HostTests.Menu, "Visor");
            SnapshotLeftAtStart = File.Exists(HostTests.PathOf("MixAndMatchCosmetics_UnlockSnapshot.txt"));
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    /// <summary>
    /// Each test starts on a new catalogue from the example's host, with the plug-in loaded once by the fixture, and
    /// with no item colours: the tabs' own pickers drop them.
    /// </summary>
    public abstract class HostTests
    {
        protected readonly HostFixture Fixture;
        protected readonly MetaManager Game;

        protected HostTests(HostFixture fixture)
        {
            Fixture = fixture;
            Game = Host.BuildCatalogue();
            Game.Start();
            foreach (var tab in Enum.GetValues<CosmeticType>()) PickTabColor(tab, Game.colorsEquipped[(int)tab]);
        }

        public static PlayerCosmetics Menu => PlayerAvatarMenu.instance.playerCosmetics;

        public static string PathOf(string file) => Path.Combine(Application.persistentDataPath, file);

        public static string[] Lines(string file) => File.Exists(PathOf(file)) ? File.ReadAllLines(PathOf(file)) : new string[0];

        /// <summary>
        /// The palette index an item wears on that avatar, -1 when it isn't worn or painted.
        /// </summary>
        public static int ColorOf(PlayerCosmetics pc, string item)
        {
            var worn = pc.playerMaterials.FirstOrDefault(m => m.cosmetic.cosmeticAsset.name == item);
            return worn == null ? -1 : MetaManager.instance.colors.IndexOf(worn.material.GetColor(Shader.PropertyToID("_AlbedoColor")));
        }

        protected CosmeticAsset Item(string name) => Game.cosmeticAssets.Single(a => a.name == name);

        protected int IndexOf(string name) => Game.cosmeticAssets.IndexOf(Item(name));

        protected string[] Worn() => Game.cosmeticEquipped.Select(i => Game.cosmeticAssets[i].name).ToArray();

        protected ConfigEntry<bool> Setting(string key) => Fixture.Plugin.Config.Bind("General", key, false, "");

        /// <summary>
        /// Opens the picker from the item's own button, picks a colour and closes the picker, as a player does.
        /// </summary>
        protected void PickItemColor(string item, int color)
        {
            var page = new MenuElementCosmeticButton { cosmeticAsset = Item(item) }.ChangeColorButton();
            Game.CosmeticColorSet(page.colorKey, color);
            page.OnDestroy();
        }

        /// <summary>
        /// The same from the tab's button.
        /// </summary>
        protected void PickTabColor(CosmeticType tab, int color)
        {
            var page = new MenuElementCosmeticSection { type = tab }.ChangeColorButton();
            Game.CosmeticColorSet(page.colorKey, color);
            page.OnDestroy();
        }
    }
}
