using HarmonyLib;

namespace MixAndMatchCosmetics
{
    /// <summary>
    /// Appends MixAndMatchCosmetics' major.minor version tag to the Photon version string, so its rooms are
    /// walled off from players without the same mod version. Major/minor only, so patch releases stay
    /// mutually compatible.
    /// </summary>
    internal static class LobbyGate
    {
        /// <summary>
        /// Version "1.1.1" gives the tag "-MixAndMatch1.1".
        /// </summary>
        internal static readonly string Tag = "-MixAndMatch" + MajorMinor(Plugin.Version);

        private static string MajorMinor(string version)
        {
            var parts = version.Split('.');
            // A version with no dot is used whole.
            return parts.Length < 2 ? version : parts[0] + "." + parts[1];
        }

        [HarmonyPatch(typeof(DataDirector), "PhotonVersionGet")]
        private static class PhotonVersionGetPatch
        {
            private static void Postfix(ref string __result)
            {
                // A result that already ends with the tag is not tagged twice.
                if (!__result.EndsWith(Tag)) __result += Tag;
            }
        }
    }
}
