using HarmonyLib;

namespace MixAndMatchCosmetics;

// Tags the Photon version, so only players running the same major.minor of the mix share lobbies.
internal static class LobbyGate
{
    private static string MajorMinor(string version)
    {
        // "1.0.0" splits into three parts and gives "1.0"; a version with no dot is used whole.
        var parts = version.Split('.');
        if (parts.Length < 2) { return version; }

        return parts[0] + "." + parts[1];
    }

    internal static readonly string Tag = "-MixAndMatch" + MajorMinor(Plugin.Version);

    [HarmonyPatch(typeof(DataDirector), nameof(DataDirector.PhotonVersionGet))]
    private static class PhotonVersionGetPatch
    {
        private static void Postfix(ref string __result)
        {
            // Skips the append when the result already carries the tag, so it is never doubled.
            if (!__result.EndsWith(Tag))
            {
                __result += Tag;
            }
        }
    }
}
