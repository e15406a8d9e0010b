using System.Collections.Generic;
using HarmonyLib;

namespace MixAndMatchCosmetics
{
    internal static class MixAndMatch
    {
        internal static bool Active => Plugin.MixEnabled.Value;

        /// <summary>
        /// Vanilla canEquipMultiple per tab, recorded the first time Apply sees the tab, so turning
        /// the mix off can restore it.
        /// </summary>
        private static readonly Dictionary<CosmeticTypeAsset, bool> originalFlags =
            new Dictionary<CosmeticTypeAsset, bool>();

        // while active, canEquipMultiple is forced on for every tab without meshSwitch; otherwise the
        // original values are restored
        internal static void Apply(bool refreshAvatar)
        {
            var mm = MetaManager.instance;
            if (mm == null) return;
            foreach (var typeAsset in mm.cosmeticTypeAssets)
            {
                if (typeAsset == null) continue;

                if (!originalFlags.TryGetValue(typeAsset, out var original))
                {
                    original = typeAsset.canEquipMultiple;   // first sighting on this run is the vanilla value
                    originalFlags[typeAsset] = original;
                }

                // meshSwitch tabs always keep their original value.
                typeAsset.canEquipMultiple = Active ? (original || !typeAsset.meshSwitch) : original;
            }

            // Pushes the change to the local avatar only once the save is ready.
            if (refreshAvatar && mm.saveReady)
                mm.CosmeticPlayerUpdateLocal(true, true);
        }

        /// <summary>
        /// Falls back to the live value for a tab Apply has not recorded yet.
        /// </summary>
        private static bool OriginalCanEquipMultiple(CosmeticTypeAsset typeAsset) =>
            originalFlags.TryGetValue(typeAsset, out var original) ? original : typeAsset.canEquipMultiple;

        [HarmonyPatch(typeof(MetaManager), "GetCosmeticsToUnequip")]
        private static class GetCosmeticsToUnequipPatch
        {
            /// <summary>
            /// While active, this replaces the game's method. Only meshSwitch tabs that were not
            /// originally multi-equip still unequip same-tab items; everywhere else nothing is
            /// unequipped.
            /// </summary>
            private static bool Prefix(MetaManager __instance, List<int> _cosmeticEquipped,
                                       CosmeticAsset _cosmeticAssetNew, ref List<CosmeticAsset> __result)
            {
                if (!Active) return true;

                var toUnequip = new List<CosmeticAsset>();
                if (_cosmeticAssetNew != null)
                {
                    var typeAsset = __instance.cosmeticTypeAssets[(int)_cosmeticAssetNew.type];
                    if (typeAsset != null && typeAsset.meshSwitch && !OriginalCanEquipMultiple(typeAsset))
                    {
                        foreach (var i in _cosmeticEquipped)
                        {
                            if (i < 0 || i >= __instance.cosmeticAssets.Count) continue;
                            var other = __instance.cosmeticAssets[i];
                            if (other != null && other != _cosmeticAssetNew && other.type == _cosmeticAssetNew.type)
                                toUnequip.Add(other);
                        }
                    }
                }

                __result = toUnequip;
                return false;
            }
        }

        [HarmonyPatch(typeof(MetaManager), "Start")]
        private static class MetaManagerStartPatch
        {
            /// <summary>
            /// Covers a MetaManager that starts after the plugin loaded; Awake handles one that
            /// already exists.
            /// </summary>
            private static void Postfix()
            {
                Apply(false);
                UnlockAll.Apply();
            }
        }
    }
}
