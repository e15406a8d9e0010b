using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace MixAndMatchCosmetics;

// "Unlock all cosmetics", remembers which cosmetics you have really unlocked,
// then unlocks everything.
// Switch back off: restores exactly that unlock list (plus anything you really
// unlocked meanwhile) and takes off equipped cosmetics that are no longer unlocked.
internal static class UnlockAll
{
    // The real unlocks recorded while the switch was on, including cosmetics you
    // unlocked afterwards. Null while the switch is off.
    // Backed by a file, so it survives restarts.
    private static HashSet<string>? snapshot;
    private static bool snapshotLoaded;

    private static string SnapshotPath =>
        Path.Combine(Application.persistentDataPath, "MixAndMatchCosmetics_UnlockSnapshot.txt");

    /// <summary>
    /// Follows the snapshot, not the config value. A snapshot loaded while the switch is off makes
    /// Apply roll back.
    /// </summary>
    internal static bool Active => snapshot != null;

    internal static void Apply()
    {
        var mm = MetaManager.instance;
        // Returns before the file is read, so Active stays false until the save is ready and no
        // real unlocks are recorded before then.
        if (mm == null || !mm.saveReady) { return; }

        LoadSnapshot();

        if (Plugin.UnlockAllEnabled.Value)
        {
            if (snapshot == null)
            {
                // Taken only when no snapshot exists. A file left from an earlier session wins, so
                // an already unlocked-all list never overwrites the real one.
                snapshot = mm.cosmeticUnlocks
                    .Where(i => i >= 0 && i < mm.cosmeticAssets.Count && mm.cosmeticAssets[i] != null)
                    .Select(i => mm.cosmeticAssets[i].name)
                    .ToHashSet();
                WriteSnapshot();
                Plugin.Log.LogInfo($"Saved snapshot of {snapshot.Count} real unlocks.");
            }

            var added = 0;
            for (var i = 0; i < mm.cosmeticAssets.Count; i++)
            {
                var asset = mm.cosmeticAssets[i];
                // Assets with an invalid prefab are never unlocked. The Contains check keeps ids
                // from being added twice.
                if (asset == null || !asset.prefab.IsValid() || mm.cosmeticUnlocks.Contains(i)) { continue; }

                mm.cosmeticUnlocks.Add(i);
                added++;
            }

            if (added > 0)
            {
                // Unlocked but NOT equipped.
                mm.Save();
                Plugin.Log.LogInfo($"Unlocked {added} cosmetics.");
            }
        }
        else
        {
            // Back to the real list.
            // Name-based snapshot: asset indices can change between sessions,
            // index based unlocks could point at the wrong cosmetics.
            if (snapshot != null)
            {
                var restored = new List<int>();
                for (var i = 0; i < mm.cosmeticAssets.Count; i++)
                {
                    var asset = mm.cosmeticAssets[i];
                    if (asset != null && snapshot.Contains(asset.name)) { restored.Add(i); }
                }

                // Replaces the whole list. Any unlock whose name is not in the snapshot is
                // dropped.
                mm.cosmeticUnlocks = restored;

                // Cosmetics that came off the unlock list have to come off
                // equipped too.
                var stripped = mm.cosmeticEquipped.RemoveAll(id => !restored.Contains(id));

                mm.Save();

                // Cleared only after Save, so the file stays if the save fails first.
                snapshot = null;
                DeleteSnapshot();
                Plugin.Log.LogInfo(
                    $"Rolled back to {restored.Count} real unlocks, took off {stripped} locked items.");

                if (stripped > 0)
                {
                    mm.CosmeticPlayerUpdateLocal(force: true, tween: true);
                }
            }
        }

        // Runs on both branches, even when nothing changed.
        CosmeticTokenUI.instance?.Setup(); // Catalogue colours follow the unlock list.
    }

    // Positions of the snapshot cosmetics in the current asset list.
    private static List<int> SnapshotIndices(MetaManager mm)
    {
        var indices = new List<int>();
        for (var i = 0; i < mm.cosmeticAssets.Count; i++)
        {
            var asset = mm.cosmeticAssets[i];
            // Callers must make sure a snapshot exists.
            if (asset != null && snapshot!.Contains(asset.name)) { indices.Add(i); }
        }

        return indices;
    }

    private static void LoadSnapshot()
    {
        if (snapshotLoaded) { return; }
        // Set before the read, so a failed read is not retried this session and the switch counts
        // as off.
        snapshotLoaded = true;

        try
        {
            if (File.Exists(SnapshotPath))
            {
                // Empty lines are ignored.
                snapshot = File.ReadAllLines(SnapshotPath).Where(l => l.Length > 0).ToHashSet();
                Plugin.Log.LogInfo($"Found unlock snapshot with {snapshot.Count} entries.");
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Could not read unlock snapshot: {e}");
        }
    }

    private static void WriteSnapshot()
    {
        try
        {
            // Temp file then move, so a crash mid-write never leaves half a file.
            var tmp = SnapshotPath + ".tmp";
            File.WriteAllLines(tmp, snapshot!.OrderBy(n => n));
            // File.Move throws when the target exists, so the old file goes first.
            if (File.Exists(SnapshotPath)) { File.Delete(SnapshotPath); }
            File.Move(tmp, SnapshotPath);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Could not write unlock snapshot: {e}");
        }
    }

    private static void DeleteSnapshot()
    {
        try
        {
            if (File.Exists(SnapshotPath)) { File.Delete(SnapshotPath); }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError($"Could not delete unlock snapshot: {e}");
        }
    }

    // ---- keep snapshot up to date while the switch is on -----------------
    // Otherwise unlocks you earn after flipping the switch on vanish at next start.

    [HarmonyPatch(typeof(MetaManager), nameof(MetaManager.CosmeticUnlock))]
    private static class CosmeticUnlockPatch
    {
        private static void Prefix(CosmeticAsset _cosmeticAsset)
        {
            if (!Active || _cosmeticAsset == null) { return; }

            // A name already present is not written to the file again.
            if (snapshot!.Add(_cosmeticAsset.name))
            {
                WriteSnapshot();
                Plugin.Log.LogInfo($"Real unlock recorded: {_cosmeticAsset.name}");
            }
        }
    }

    // ---- CosmeticLockedGet sees the real unlocks while the switch is on ---
    // The list is swapped only for the duration of the original method and
    // restored in a finalizer.

    [HarmonyPatch(typeof(MetaManager), nameof(MetaManager.CosmeticLockedGet))]
    private static class CosmeticLockedGetPatch
    {
        private static void Prefix(MetaManager __instance, ref List<int>? __state)
        {
            if (!Active) { return; }

            __state = __instance.cosmeticUnlocks;
            // The game's method sees only real unlocks, so items unlocked only by the switch read
            // as locked.
            __instance.cosmeticUnlocks = SnapshotIndices(__instance);
        }

        private static void Finalizer(MetaManager __instance, List<int>? __state)
        {
            // Runs even if the game's method throws. A null state means the prefix never swapped
            // the list.
            if (__state != null) { __instance.cosmeticUnlocks = __state; }
        }
    }
}
