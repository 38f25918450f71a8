/*
 * Harmony prefix that returns false for a null source, which makes Harmony skip the original
 * CopyFrom body so the destination storage settings stay unchanged.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace BottomlessPit
{
    // Skip StorageSettings.CopyFrom when the source settings are null.
    [HarmonyPatch(typeof(StorageSettings), nameof(StorageSettings.CopyFrom))]
    public static class Patch_StorageSettings_CopyFrom_NullGuard
    {
        public static bool Prefix(StorageSettings other)
        {
            return other != null;
        }
    }
}
