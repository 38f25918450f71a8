/*
 * When hiding is enabled, four Harmony prefixes cancel the drawing of any thing whose position
 * cell holds a pit. They cover mesh printing, immediate drawing, dynamic draw phases and GUI
 * overlays. Each prefix returns false only when the toggle is on, the thing is not itself a pit,
 * it is on a map, and a pit sits at its position. Otherwise the vanilla method runs.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace BottomlessPit
{
    [HarmonyPatch(typeof(Thing), nameof(Thing.Print))]
    public static class Patch_Thing_Print
    {
        public static bool Prefix(Thing __instance)
        {
            if (!BottomlessPitSettings.hideItemsEnabled)
                return true;

            // Without this exemption the pit would find itself at its own position and hide
            // itself.
            if (__instance is Building_BottomlessPit)
                return true;

            Map map = __instance.Map;
            if (map == null)
                return true;

            // Only the thing's Position cell is checked, so for a multi-cell thing only its root
            // cell counts.
            Building_BottomlessPit pit = __instance.Position.GetFirstThing<Building_BottomlessPit>(map);
            return pit == null;
        }
    }

    [HarmonyPatch(typeof(Thing), nameof(Thing.DrawGUIOverlay))]
    public static class Patch_Thing_DrawGUIOverlay
    {
        /// <summary>
        /// The overlay is what draws labels such as stack counts, so it is cancelled along with the
        /// item's own graphic.
        /// </summary>
        public static bool Prefix(Thing __instance)
        {
            if (!BottomlessPitSettings.hideItemsEnabled)
                return true;

            if (__instance is Building_BottomlessPit)
                return true;

            Map map = __instance.Map;
            if (map == null)
                return true;

            Building_BottomlessPit pit = __instance.Position.GetFirstThing<Building_BottomlessPit>(map);
            return pit == null;
        }
    }

    [HarmonyPatch(typeof(Thing), nameof(Thing.DrawNowAt))]
    public static class Patch_Thing_DrawNowAt
    {
        public static bool Prefix(Thing __instance)
        {
            if (!BottomlessPitSettings.hideItemsEnabled)
                return true;

            if (__instance is Building_BottomlessPit)
                return true;

            Map map = __instance.Map;
            if (map == null)
                return true;

            Building_BottomlessPit pit = __instance.Position.GetFirstThing<Building_BottomlessPit>(map);
            return pit == null;
        }
    }

    [HarmonyPatch(typeof(Thing), nameof(Thing.DynamicDrawPhaseAt))]
    public static class Patch_Thing_DynamicDrawPhaseAt
    {
        public static bool Prefix(Thing __instance)
        {
            if (!BottomlessPitSettings.hideItemsEnabled)
                return true;

            if (__instance is Building_BottomlessPit)
                return true;

            Map map = __instance.Map;
            if (map == null)
                return true;

            Building_BottomlessPit pit = __instance.Position.GetFirstThing<Building_BottomlessPit>(map);
            return pit == null;
        }
    }
}
