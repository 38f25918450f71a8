/*
 * When the no-rot option is on, this Harmony prefix returns false, skipping the rare rot tick for
 * any rottable thing on a map whose position cell also holds a pit. Returning true lets vanilla
 * rotting run.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace BottomlessPit
{
    [HarmonyPatch(typeof(CompRottable), nameof(CompRottable.CompTickRare))]
    public static class Patch_CompRottable_CompTickRare
    {
        public static bool Prefix(CompRottable __instance)
        {
            if (!BottomlessPitSettings.noRotEnabled)
                return true;

            Map map = __instance.parent?.Map;
            if (map == null)
                return true;

            Building_BottomlessPit pit = __instance.parent.Position.GetFirstThing<Building_BottomlessPit>(map);
            return pit == null;
        }
    }
}
