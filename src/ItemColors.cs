using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace MixAndMatchCosmetics
{
    /// <summary>
    /// Per-item color override: the color picker opened from a single cosmetic changes just that one item's
    /// color instead of the tab's shared color.
    /// </summary>
    internal static class ItemColors
    {
        /// <summary>
        /// Photon custom-property key under which each player publishes their item colors; every
        /// peer reads the same key.
        /// </summary>
        private const string PropKey = "MAMC.itemColors";

        // asset name -> color index, kept by asset name so entries survive the game reordering
        // MetaManager.colorPresets or MetaManager.cosmeticAssets between sessions
        private static readonly Dictionary<string, int> overrides = new Dictionary<string, int>();
        /// <summary>
        /// Cache for LocalMap. Changed() sets it to null, and it is rebuilt on next use.
        /// </summary>
        private static Dictionary<int, int> localMap;   // overrides resolved onto this install's cosmeticAssets indices
        private static bool loaded;

        // the cosmetic being recolored while the color picker is open, captured from the button you clicked
        private static CosmeticAsset editing;

        private static readonly int AlbedoColor = Shader.PropertyToID("_AlbedoColor");
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int FresnelColor = Shader.PropertyToID("_FresnelColor");

        private static string FilePath => Path.Combine(
            Application.persistentDataPath, "MixAndMatchCosmetics_ItemColors.txt");

        /// <summary>
        /// Loads the overrides file once per run. The loaded flag is set before reading, so a
        /// failed or missing read is not retried.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (loaded) return;
            loaded = true;
            try
            {
                if (!File.Exists(FilePath)) return;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    // Splits at the last '=' so an asset name may itself contain '='. eq > 0
                    // rejects empty names, unparsable lines are skipped, and for a repeated name
                    // the later line wins.
                    var eq = line.LastIndexOf('=');
                    if (eq > 0 && int.TryParse(line.Substring(eq + 1), out var color))
                        overrides[line.Substring(0, eq)] = color;
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Could not read item colors: {ex}");
            }
        }

        /// <summary>
        /// Every change to overrides must come through here, so the cache is dropped, the file
        /// rewritten and other players updated.
        /// </summary>
        private static void Changed()
        {
            localMap = null;
            try
            {
                // Writes a .tmp file first so a failed write leaves the existing file as it was.
                // File.Move will not overwrite, hence the delete.
                var tmp = FilePath + ".tmp";
                File.WriteAllLines(tmp, overrides.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value));
                if (File.Exists(FilePath)) File.Delete(FilePath);
                File.Move(tmp, FilePath);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Could not save item colors: {ex}");
            }
            // Outside the try, so other players are updated even when saving fails.
            Publish();
        }

        /// <summary>
        /// Returns null, without caching, while MetaManager is not up yet. Keys are indices into
        /// this install's cosmeticAssets.
        /// </summary>
        private static Dictionary<int, int> LocalMap()
        {
            EnsureLoaded();
            var mm = MetaManager.instance;
            if (mm == null) return null;
            if (localMap != null) return localMap;
            localMap = new Dictionary<int, int>();
            for (var i = 0; i < mm.cosmeticAssets.Count; i++)
            {
                var asset = mm.cosmeticAssets[i];
                if (asset != null && overrides.TryGetValue(asset.name, out var color))
                    localMap[i] = color;
            }
            return localMap;
        }

        private static bool HasOverride(CosmeticAsset asset) => asset != null && overrides.ContainsKey(asset.name);

        /// <summary>
        /// Joining a room publishes our colors. A peer's property change repaints only that peer's
        /// avatars.
        /// </summary>
        internal class Callbacks : MonoBehaviourPunCallbacks
        {
            public override void OnJoinedRoom() => Publish();
            public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
            {
                if (changedProps != null && changedProps.ContainsKey(PropKey))
                    RefreshPlayer(targetPlayer);
            }
        }

        /// <summary>
        /// Sends the map as flat index/color pairs, e.g. {3→5, 10→2} becomes [3,5,10,2]. An empty
        /// map is still sent, which clears colors we published before.
        /// </summary>
        internal static void Publish()
        {
            if (!PhotonNetwork.InRoom) return;
            var map = LocalMap() ?? new Dictionary<int, int>();
            var flat = new int[map.Count * 2];
            var i = 0;
            foreach (var pair in map)
            {
                flat[i++] = pair.Key;
                flat[i++] = pair.Value;
            }
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { PropKey, flat } });
        }

        /// <summary>
        /// Picks whose colors to paint: the avatar behind a death head or an in-game avatar. The
        /// menu avatar has none and shows the hovered preset's colors if previewing, else our own.
        /// </summary>
        private static Dictionary<int, int> MapFor(PlayerCosmetics pc)
        {
            PlayerAvatar avatar = null;
            if (pc.deathHead != null) avatar = pc.deathHead.playerAvatar;
            else if (pc.playerAvatarVisuals != null && !pc.playerAvatarVisuals.isMenuAvatar)
                avatar = pc.playerAvatarVisuals.playerAvatar;
            // The preset preview only applies to avatar-less (menu) cosmetics.
            if (avatar == null && PresetPreviewMap() is { } preview) return preview;
            if (avatar == null || avatar.isLocal || !SemiFunc.IsMultiplayer() || avatar.photonView == null)
                return LocalMap();
            var owner = avatar.photonView.Owner;
            // A remote player who never published gets null, so their items keep the tab colors. A
            // trailing unpaired entry is ignored.
            if (owner != null && owner.CustomProperties.TryGetValue(PropKey, out var raw) && raw is int[] flat)
            {
                var map = new Dictionary<int, int>();
                for (var i = 0; i + 1 < flat.Length; i += 2)
                    map[flat[i]] = flat[i + 1];
                return map;
            }
            return null;
        }

        internal static void RefreshPlayer(Player target)
        {
            foreach (var avatar in SemiFunc.PlayerGetList())
            {
                if (avatar == null || avatar.photonView == null || avatar.photonView.Owner != target) continue;
                Refresh(avatar.playerCosmetics);
                if (avatar.playerDeathHead != null) Refresh(avatar.playerDeathHead.playerCosmetics);
            }
        }

        private static void RefreshLocalAvatars()
        {
            var local = SemiFunc.PlayerGetLocal();
            if (local != null)
            {
                Refresh(local.playerCosmetics);
                if (local.playerDeathHead != null) Refresh(local.playerDeathHead.playerCosmetics);
            }
            if (PlayerAvatarMenu.instance != null) Refresh(PlayerAvatarMenu.instance.playerCosmetics);
        }

        // re-running the game's color setup with the same indices reapplies the tab colors, after which
        // its postfix applies the item overrides on top
        private static void Refresh(PlayerCosmetics pc)
        {
            if (pc == null || pc.colorsEquipped == null) return;
            if (pc.colorsEquipped.All(c => c >= 0)) pc.SetupColorsLogic(pc.colorsEquipped.ToArray());
            else Apply(pc);
        }

        /// <summary>
        /// Paints each worn item whose asset has an entry in the map. Indices are resolved against
        /// this install's cosmeticAssets, and color indices outside mm.colors are skipped.
        /// </summary>
        internal static void Apply(PlayerCosmetics pc)
        {
            if (!MixAndMatch.Active || pc == null || pc.playerMaterials == null) return;
            var mm = MetaManager.instance;
            if (mm == null || mm.colors == null || mm.colors.Count == 0) return;
            var map = MapFor(pc);
            if (map == null || map.Count == 0) return;
            foreach (var pm in pc.playerMaterials)
            {
                if (pm == null || pm.material == null || pm.cosmetic == null || pm.cosmetic.cosmeticAsset == null) continue;
                var index = mm.cosmeticAssets.IndexOf(pm.cosmetic.cosmeticAsset);
                if (index < 0 || !map.TryGetValue(index, out var color) || color < 0 || color >= mm.colors.Count) continue;
                pm.ColorSet(AlbedoColor, EmissionColor, FresnelColor, color);
            }
        }

        internal static void CreateCallbacks()
        {
            // HideAndDontSave plus DontDestroyOnLoad keep the callback object alive across scene
            // loads.
            var go = new GameObject("MixAndMatchCosmetics.Callbacks")
            {
                hideFlags = HideFlags.HideAndDontSave
            };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<Callbacks>();
        }

        [HarmonyPatch(typeof(PlayerCosmetics), "SetupColorsLogic")]
        private static class SetupColorsLogicPatch
        {
            private static void Postfix(PlayerCosmetics __instance) => Apply(__instance);
        }

        [HarmonyPatch(typeof(PlayerCosmetics), "SetupColorsAllLogic")]
        private static class SetupColorsAllLogicPatch
        {
            private static void Postfix(PlayerCosmetics __instance) => Apply(__instance);
        }

        [HarmonyPatch(typeof(PlayerCosmetics), "SetupCosmeticsLogic")]
        private static class SetupCosmeticsLogicPatch
        {
            private static void Postfix(PlayerCosmetics __instance) => Apply(__instance);
        }

        [HarmonyPatch(typeof(MenuElementCosmeticButton), "ChangeColorButton")]
        private static class ItemColorButtonPatch
        {
            // opening the picker from an item's button targets that item
            private static void Prefix(MenuElementCosmeticButton __instance)
                => editing = MixAndMatch.Active ? __instance.cosmeticAsset : null;
        }

        // opening the picker from a tab targets the tab's shared color
        [HarmonyPatch(typeof(MenuElementCosmeticSection), "ChangeColorButton")]
        private static class SectionColorButtonPatch
        {
            private static void Prefix() => editing = null;
        }

        // the picker clears `editing` whenever it closes
        [HarmonyPatch(typeof(MenuPageColor), "OnDestroy")]
        private static class ColorPageClosedPatch
        {
            private static void Postfix() => editing = null;
        }

        [HarmonyPatch(typeof(MenuPageColor), "SelectedColorIDGet")]
        private static class SelectedColorPatch
        {
            // shows the picker the item's own color as selected instead of the tab's
            private static void Postfix(MenuPageColor __instance, ref int __result)
            {
                // Only a picker for the edited item's own tab shows the item color; pickers for
                // other tabs are untouched.
                if (editing == null || __instance.colorKey != (int)editing.type) return;
                EnsureLoaded();
                if (overrides.TryGetValue(editing.name, out var color)) __result = color;
            }
        }

        [HarmonyPatch(typeof(MetaManager), "CosmeticColorSet")]
        private static class CosmeticColorSetPatch
        {
            private static bool Prefix(MetaManager __instance, int _index, int _colorID)
            {
                // While a preset is being put on, the game's own color writes go through unchanged
                // and item colors are settled in TogglePresetPatch.Postfix.
                if (!MixAndMatch.Active || applyingPreset >= 0) return true;
                EnsureLoaded();
                if (editing != null && (int)editing.type == _index)
                {
                    overrides[editing.name] = _colorID;
                    Changed();
                    RefreshLocalAvatars();
                    // Skips the game's method, so the tab's shared color stays as it was.
                    return false;
                }
                // base-game path: the tab's shared color changes, so an item's own color is dropped
                var cleared = false;
                // Drops overrides for every asset of that tab, worn or not.
                foreach (var asset in __instance.cosmeticAssets)
                    if (asset != null && (int)asset.type == _index && overrides.Remove(asset.name)) cleared = true;
                if (cleared) { Changed(); RefreshLocalAvatars(); }
                return true;
            }
        }

        // when an item is equipped, the other tintable items already worn in its tab keep the tab's
        // previous color as their own
        [HarmonyPatch(typeof(MetaManager), "CosmeticEquip")]
        private static class CosmeticEquipPatch
        {
            private static void Prefix(MetaManager __instance, CosmeticAsset _cosmeticAssetNew, bool _isPreview,
                out int __state)
            {
                // -1 means no previous tab color was captured, and the Postfix then does nothing.
                __state = -1;
                if (_isPreview || _cosmeticAssetNew == null || __instance.colorsEquipped == null) return;
                var tabIndex = (int)_cosmeticAssetNew.type;
                if (tabIndex >= 0 && tabIndex < __instance.colorsEquipped.Length)
                    __state = __instance.colorsEquipped[tabIndex];
            }

            private static void Postfix(MetaManager __instance, CosmeticAsset _cosmeticAssetNew, bool _isPreview,
                bool __result, int __state)
            {
                // A false __result means the equip did not happen.
                if (!__result || _isPreview || __state < 0 || !MixAndMatch.Active || applyingPreset >= 0) return;
                EnsureLoaded();
                var adopted = false;
                foreach (var i in __instance.cosmeticEquipped)
                {
                    if (i < 0 || i >= __instance.cosmeticAssets.Count) continue;
                    var other = __instance.cosmeticAssets[i];
                    if (other == null || other == _cosmeticAssetNew || other.type != _cosmeticAssetNew.type) continue;
                    // Items that already have their own color keep it; untintable items are
                    // skipped.
                    if (!other.tintable || HasOverride(other)) continue;
                    // Example: tab color 4, hat A worn, hat B equipped, so A stores 4 and keeps it
                    // if B is later recolored on its own.
                    overrides[other.name] = __state;
                    adopted = true;
                }
                if (adopted) Changed();
            }
        }

        [HarmonyPatch(typeof(MetaManager), "CosmeticPresetSet")]
        private static class PresetSetPatch
        {
            /// <summary>
            /// Saving a preset records the current item colors of its items by preset index. Saving
            /// an empty preset forgets that index.
            /// </summary>
            private static void Postfix(MetaManager __instance, int _index, List<int> _cosmeticEquipped)
            {
                EnsureLoaded();
                EnsurePresetsLoaded();
                if (_cosmeticEquipped == null || _cosmeticEquipped.Count == 0)
                {
                    presetColors.Remove(_index);
                }
                else
                {
                    var map = new Dictionary<string, int>();
                    foreach (var asset in PresetAssets(__instance, _index))
                        if (overrides.TryGetValue(asset.name, out var color)) map[asset.name] = color;
                    presetColors[_index] = map;
                }
                SavePresets();
            }
        }

        [HarmonyPatch(typeof(MenuElementCosmeticPreset), "TogglePreset")]
        private static class TogglePresetPatch
        {
            // only a preset that is being put on (not one already worn) takes over the item colors; color
            // changes made by the game while it applies the preset are ignored until Postfix
            private static void Prefix(MenuElementCosmeticPreset __instance, out bool __state)
            {
                var mm = MetaManager.instance;
                var index = __instance.presetIndex;
                // Presets with neither items nor colors, or ones already worn, are left to the
                // game alone.
                __state = MixAndMatch.Active && mm != null
                    && (mm.cosmeticPresets[index].Count > 0 || mm.colorPresets[index].Count > 0)
                    && !__instance.IsEquipped();
                // Makes CosmeticColorSetPatch and CosmeticEquipPatch stand aside until Postfix.
                if (__state) applyingPreset = index;
            }

            private static void Postfix(MenuElementCosmeticPreset __instance, bool __state)
            {
                if (!__state) return;
                applyingPreset = -1;
                var mm = MetaManager.instance;
                if (mm == null) return;
                EnsureLoaded();
                var map = PresetMap(__instance.presetIndex);
                // Preset items without a recorded color lose their override and follow the tab
                // color. Items outside the preset keep theirs.
                foreach (var asset in PresetAssets(mm, __instance.presetIndex))
                {
                    if (map.TryGetValue(asset.name, out var color)) overrides[asset.name] = color;
                    else overrides.Remove(asset.name);
                }
                Changed();
                RefreshLocalAvatars();
            }

            /// <summary>
            /// Clears applyingPreset even when TogglePreset throws, so later color changes are not
            /// ignored for good. Returning the exception passes it on unchanged.
            /// </summary>
            private static System.Exception Finalizer(System.Exception __exception)
            {
                applyingPreset = -1;
                return __exception;
            }
        }

        [HarmonyPatch(typeof(MenuElementCosmeticPreset), "IsEquipped")]
        private static class PresetIsEquippedPatch
        {
            // a preset whose items match the worn outfit still counts as not equipped when its recorded item
            // colors differ from the current ones; runs after the game's own comparison so only a true result can change
            private static void Postfix(MenuElementCosmeticPreset __instance, ref bool __result)
            {
                if (!__result || !MixAndMatch.Active || MetaManager.instance == null) return;
                EnsureLoaded();
                var map = PresetMap(__instance.presetIndex);
                foreach (var asset in PresetAssets(MetaManager.instance, __instance.presetIndex))
                {
                    var hasOverride = overrides.TryGetValue(asset.name, out var color);
                    var presetHasOverride = map.TryGetValue(asset.name, out var presetColor);
                    if (hasOverride != presetHasOverride || (hasOverride && color != presetColor))
                    {
                        __result = false;
                        return;
                    }
                }
            }
        }

        // presets' recorded item colors live in a sidecar file
        private static string PresetFilePath => Path.Combine(
            Application.persistentDataPath, "MixAndMatchCosmetics_PresetColors.txt");

        private static readonly Dictionary<int, Dictionary<string, int>> presetColors
            = new Dictionary<int, Dictionary<string, int>>();
        private static bool presetsLoaded;

        /// <summary>
        /// Lines look like "index|assetName=color", e.g. "2|Hat=5". The first '|' and last '='
        /// bound the name, which must not be empty.
        /// </summary>
        private static void EnsurePresetsLoaded()
        {
            if (presetsLoaded) return;
            presetsLoaded = true;
            try
            {
                if (!File.Exists(PresetFilePath)) return;
                foreach (var line in File.ReadAllLines(PresetFilePath))
                {
                    var bar = line.IndexOf('|');
                    var eq = line.LastIndexOf('=');
                    if (bar > 0 && eq > bar + 1
                        && int.TryParse(line.Substring(0, bar), out var index)
                        && int.TryParse(line.Substring(eq + 1), out var color))
                    {
                        if (!presetColors.TryGetValue(index, out var map))
                            presetColors[index] = map = new Dictionary<string, int>();
                        map[line.Substring(bar + 1, eq - bar - 1)] = color;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Could not read preset colors: {ex}");
            }
        }

        private static void SavePresets()
        {
            try
            {
                // Presets with an empty map write no lines and come back absent, which PresetMap
                // treats the same as empty.
                var lines = presetColors.OrderBy(p => p.Key)
                    .SelectMany(p => p.Value.OrderBy(q => q.Key)
                        .Select(q => $"{p.Key}|{q.Key}={q.Value}"));
                var tmp = PresetFilePath + ".tmp";
                File.WriteAllLines(tmp, lines);
                if (File.Exists(PresetFilePath)) File.Delete(PresetFilePath);
                File.Move(tmp, PresetFilePath);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogError($"Could not save preset colors: {ex}");
            }
        }

        // presets without recorded colors give an empty map, so their items use the tabs' shared colors
        private static Dictionary<string, int> PresetMap(int index)
        {
            EnsurePresetsLoaded();
            return presetColors.TryGetValue(index, out var map) ? map : new Dictionary<string, int>();
        }

        /// <summary>
        /// Yields nothing for an out-of-range preset and skips bad or null entries.
        /// </summary>
        private static IEnumerable<CosmeticAsset> PresetAssets(MetaManager mm, int index)
        {
            if (index < 0 || index >= mm.cosmeticPresets.Count) yield break;
            foreach (var i in mm.cosmeticPresets[index])
                if (i >= 0 && i < mm.cosmeticAssets.Count && mm.cosmeticAssets[i] != null)
                    yield return mm.cosmeticAssets[i];
        }

        /// <summary>
        /// -1 means no preset is being put on.
        /// </summary>
        private static int applyingPreset = -1;

        /// <summary>
        /// -1 means no preset button is hovered.
        /// </summary>
        private static int hoveredPreset = -1;

        /// <summary>
        /// Only while the game's preview is on. Names are resolved to indices on every call,
        /// without caching.
        /// </summary>
        private static Dictionary<int, int> PresetPreviewMap()
        {
            var mm = MetaManager.instance;
            if (mm == null || hoveredPreset < 0 || !mm.cosmeticPreviewEnabled) return null;
            var map = PresetMap(hoveredPreset);
            var resolved = new Dictionary<int, int>();
            for (var i = 0; i < mm.cosmeticAssets.Count; i++)
            {
                var asset = mm.cosmeticAssets[i];
                if (asset != null && map.TryGetValue(asset.name, out var color)) resolved[i] = color;
            }
            return resolved;
        }

        [HarmonyPatch(typeof(MenuElementCosmeticPreset), "Update")]
        private static class PresetHoverPatch
        {
            /// <summary>
            /// Only the button that set hoveredPreset clears it, so buttons that are not hovered do
            /// not wipe each other's hover.
            /// </summary>
            private static void Prefix(MenuElementCosmeticPreset __instance)
            {
                var button = __instance.menuButton;
                if (button == null) return;
                if (button.hovering) hoveredPreset = __instance.presetIndex;
                else if (hoveredPreset == __instance.presetIndex) hoveredPreset = -1;
            }
        }

        [HarmonyPatch(typeof(MenuElementCosmeticPreset), "OnDisable")]
        private static class PresetDisablePatch
        {
            private static void Postfix(MenuElementCosmeticPreset __instance)
            {
                // A button disabled while hovered never reaches Update's clearing branch.
                if (hoveredPreset == __instance.presetIndex) hoveredPreset = -1;
            }
        }
    }
}
