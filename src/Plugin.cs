using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace MixAndMatchCosmetics
{
    [BepInPlugin(Guid, Name, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id.
        /// </summary>
        public const string Guid = "Renvevia.MixAndMatchCosmetics";
        public const string Name = "MixAndMatchCosmetics";
        /// <summary>
        /// Its major.minor goes into the lobby tag, so changing either separates rooms from older
        /// installs.
        /// </summary>
        public const string Version = "1.1.1";

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> MixEnabled;
        internal static ConfigEntry<bool> UnlockAllEnabled;

        private void Awake()
        {
            Log = Logger;

            MixEnabled = Config.Bind("General", "Enable mix and match", true,
                "Allow wearing any number of cosmetics from the same customization tab at once. " +
                "Click an item to put it on or take it off.");

            UnlockAllEnabled = Config.Bind("General", "Unlock all cosmetics", false,
                "On: remembers which cosmetics you have really unlocked, then unlocks everything. " +
                "Off: goes back to exactly what you had unlocked before (plus anything you unlocked from the " +
                "machine meanwhile). Turn this off before uninstalling the mod, otherwise the unlocks stay in your save.");

            // Toggling refreshes the local avatar right away.
            MixEnabled.SettingChanged += (_, __) => MixAndMatch.Apply(true);
            UnlockAllEnabled.SettingChanged += (_, __) => UnlockAll.Apply();

            new Harmony(Guid).PatchAll(typeof(Plugin).Assembly);
            ItemColors.CreateCallbacks();
            // If MetaManager already started before this plugin loaded, its Start postfix will not
            // run, so the setup is applied here.
            if (MetaManager.instance != null) { MixAndMatch.Apply(false); UnlockAll.Apply(); }

            Log.LogInfo($"{Name} {Version} loaded. Lobby tag: {LobbyGate.Tag}");
        }
    }
}
