using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace MixAndMatchCosmetics;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "Renvevia.MixAndMatchCosmetics";
    public const string Name = "MixAndMatchCosmetics";
    /// <summary>
    /// Feeds LobbyGate.Tag, so changing the major or minor part separates lobbies from older
    /// builds.
    /// </summary>
    public const string Version = "1.0.0";

    /// <summary>
    /// Assigned in Awake; using it before Awake throws.
    /// </summary>
    internal static new ManualLogSource Log = null!;

    internal static ConfigEntry<bool> MixEnabled = null!;

    internal static ConfigEntry<bool> UnlockAllEnabled = null!;

    private void Awake()
    {
        Log = Logger;

        MixEnabled = Config.Bind(
            "General",
            "Enable mix and match",
            defaultValue: true,
            description: "Allow wearing any number of cosmetics from the same customization tab at once. Click an item to put it on or take it off.");

        UnlockAllEnabled = Config.Bind(
            "General",
            "Unlock all cosmetics",
            defaultValue: false,
            description: "On: remembers which cosmetics you have really unlocked, then unlocks everything. Off: goes back to exactly what you had unlocked before (plus anything you unlocked from the machine meanwhile). Turn this off before uninstalling the mod, otherwise the unlocks stay in your save.");

        // Config changes apply live. The mix redraws the avatar; unlock changes save and rebuild
        // the catalogue inside Apply.
        MixEnabled.SettingChanged += delegate { MixAndMatch.Apply(refreshAvatar: true); };
        UnlockAllEnabled.SettingChanged += delegate { UnlockAll.Apply(); };

        // Patches go in before the immediate apply. If MetaManager does not exist yet, the Start
        // postfix applies later.
        new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);

        // Apply now in case MetaManager.Start already ran.
        if (MetaManager.instance != null)
        {
            MixAndMatch.Apply(refreshAvatar: false);
            UnlockAll.Apply();
        }

        Log.LogInfo($"{Name} {Version} loaded. Lobby tag: {LobbyGate.Tag}");
    }
}
