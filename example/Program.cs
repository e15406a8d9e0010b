// The start: plays the hosts' part around the plug-in. The game builds its catalogue and avatars, BepInEx loads the
// plug-in, the game's MetaManager starts; what comes back is printed. The tests play the host through the same Host.
using System;
using System.Collections.Generic;
using System.IO;
using MixAndMatchCosmetics;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Three tabs (Body is a mesh-switch tab that can't stack), three items each ("Crown" has no valid prefab),
        /// a palette, three preset slots, the menu avatar and the local player.
        /// </summary>
        public static MetaManager BuildCatalogue()
        {
            var mm = new MetaManager
            {
                cosmeticTypeAssets =
                {
                    new CosmeticTypeAsset { type = CosmeticType.Hat },
                    new CosmeticTypeAsset { type = CosmeticType.Face },
                    new CosmeticTypeAsset { type = CosmeticType.Body, meshSwitch = true }
                },
                colors = { new Color(1, 0, 0), new Color(0, 1, 0), new Color(0, 0, 1), new Color(1, 1, 0) },
                colorsEquipped = new[] { 0, 1, 2 },
                cosmeticUnlocks = { 0, 1, 3, 6, 7 },
                cosmeticEquipped = { 0, 3, 6 }
            };
            var items = new (string, CosmeticType, bool)[]
            {
                ("Cap", CosmeticType.Hat, true), ("Beanie", CosmeticType.Hat, true), ("Crown", CosmeticType.Hat, true),
                ("Visor", CosmeticType.Face, true), ("Monocle", CosmeticType.Face, false), ("Mask", CosmeticType.Face, true),
                ("Vest", CosmeticType.Body, true), ("Cape", CosmeticType.Body, true), ("Armour", CosmeticType.Body, true)
            };
            foreach (var (name, type, tintable) in items)
                mm.cosmeticAssets.Add(new CosmeticAsset
                {
                    name = name, type = type, tintable = tintable,
                    prefab = { path = name == "Crown" ? null : "Cosmetics/" + name }
                });
            for (var i = 0; i < 3; i++)
            {
                mm.cosmeticPresets.Add(new List<int>());
                mm.colorPresets.Add(new List<int>());
            }
            MetaManager.instance = mm;

            PlayerAvatarMenu.instance = new PlayerAvatarMenu
            {
                playerCosmetics = new PlayerCosmetics { playerAvatarVisuals = new PlayerAvatarVisuals { isMenuAvatar = true } }
            };
            SemiFunc.playerList.Clear();
            SemiFunc.playerList.Add(Avatar(PhotonNetwork.LocalPlayer, true));
            CosmeticTokenUI.instance = new CosmeticTokenUI();
            return mm;
        }

        /// <summary>
        /// A player's avatar in the level, with its death head.
        /// </summary>
        public static PlayerAvatar Avatar(Player owner, bool isLocal)
        {
            var avatar = new PlayerAvatar { isLocal = isLocal, photonView = new PhotonView { Owner = owner } };
            avatar.playerCosmetics = new PlayerCosmetics { playerAvatarVisuals = new PlayerAvatarVisuals { playerAvatar = avatar } };
            avatar.playerDeathHead = new PlayerDeathHead { playerAvatar = avatar, playerCosmetics = new PlayerCosmetics() };
            avatar.playerDeathHead.playerCosmetics.deathHead = avatar.playerDeathHead;
            return avatar;
        }

        /// <summary>
        /// As BepInEx does: the plug-in is a component, and adding it runs its Awake.
        /// </summary>
        public static Plugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    internal static class Program
    {
        private static void Main()
        {
            Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
            Directory.CreateDirectory(Application.persistentDataPath);
            var mm = Host.BuildCatalogue();
            Host.LoadPlugin();
            mm.Start();
            Console.WriteLine($"Photon version: {DataDirector.PhotonVersionGet()}");
        }
    }
}
