using System.Collections.Generic;
using HarmonyLib;

namespace MixAndMatchCosmetics;

// canEquipMultiple is the per-tab "stacking allowed" flag. While the mix is on,
// every tab without a mesh switch is allowed to stack.
internal static class MixAndMatch
{
    internal static bool Active => Plugin.MixEnabled.Value;

    internal static void Apply(bool refreshAvatar)
    {
        var meta = MetaManager.instance;
        if (meta == null) { return; }

        foreach (var typeAsset in meta.cosmeticTypeAssets)
        {
            if (typeAsset == null) { continue; }

            // Remember the real value the first time we see it, so turning the
            // mix off hands the game back exactly what it had.
            if (!originalFlags.TryGetValue(typeAsset, out var original))
            {
                original = typeAsset.canEquipMultiple;
                originalFlags[typeAsset] = original;
            }

            // A tab with no mesh switch whose original flag is false reads true while the mix is
            // on. Mesh switch tabs keep their original flag.
            typeAsset.canEquipMultiple = Active ? (original || !typeAsset.meshSwitch) : original;
        }

        // The avatar is redrawn only once the save is ready.
        if (refreshAvatar && meta.saveReady)
        {
            meta.CosmeticPlayerUpdateLocal(force: true, tween: true);
        }
    }

    /// <summary>
    /// Keyed by asset and filled once per asset, so the first value seen counts as the real one.
    /// </summary>
    private static readonly Dictionary<CosmeticTypeAsset, bool> originalFlags = [];

    // Whether the game really has stacking on for this tab; does NOT follow
    // Active.
    private static bool OriginalCanEquipMultiple(CosmeticTypeAsset typeAsset)
    {
        // Falls back to the live flag for a tab Apply has not yet recorded.
        return originalFlags.TryGetValue(typeAsset, out var original) ? original : typeAsset.canEquipMultiple;
    }

    // ---- strip a tab clean instead of only one item -----------------------
    //
    // Applies to mesh switch tabs where the game does not allow stacking.

    [HarmonyPatch(typeof(MetaManager), nameof(MetaManager.GetCosmeticsToUnequip))]
    private static class GetCosmeticsToUnequipPatch
    {
        private static bool Prefix(
            MetaManager __instance,
            List<int> _cosmeticEquipped,
            CosmeticAsset _cosmeticAssetNew,
            ref List<CosmeticAsset> __result)
        {
            if (!Active) { return true; } // Normal game.

            var toStrip = new List<CosmeticAsset>();
            if (_cosmeticAssetNew != null)
            {
                // Indexes the type list by the enum value, so the list order must match the enum.
                var typeAsset = __instance.cosmeticTypeAssets[(int)_cosmeticAssetNew.type];

                // Mesh switch tabs the game does not let stack strip every other
                // item of the same type; all other tabs strip nothing.
                bool stripTab =
                    typeAsset != null
                    && typeAsset.meshSwitch
                    && !OriginalCanEquipMultiple(typeAsset);

                if (stripTab)
                {
                    // Everything already worn in the same tab goes, not just
                    // the first one.
                    foreach (var worn in _cosmeticEquipped)
                    {
                        // Equipped ids outside the asset list are ignored rather than thrown on.
                        if (worn < 0 || worn >= __instance.cosmeticAssets.Count) { continue; }
                        var asset = __instance.cosmeticAssets[worn];
                        // The incoming item is never in its own strip list.
                        if (asset == null || asset == _cosmeticAssetNew) { continue; }
                        if (asset.type != _cosmeticAssetNew.type) { continue; }

                        toStrip.Add(asset);
                    }
                }
            }

            __result = toStrip;
            // Returning false skips the game's method, so __result is the whole answer. An empty
            // list means nothing is taken off.
            return false;
        }
    }

    // Re-apply at startup (the asset can load after our Awake).

    [HarmonyPatch(typeof(MetaManager), nameof(MetaManager.Start))]
    private static class MetaManagerStartPatch
    {
        private static void Postfix()
        {
            Apply(refreshAvatar: false);
            UnlockAll.Apply();
        }
    }
}
