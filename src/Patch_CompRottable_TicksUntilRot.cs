/*
 * Makes items inside a pit look non-perishable while the no-rot option is on. One postfix sets the
 * ticks-until-rot value to int.MaxValue, and another clears the rot text in the inspect pane. A
 * separate prefix hides corpses in pits, since corpses draw through their own method. The ticks
 * method is found by name in TargetMethod, and Prepare skips that patch class when the method
 * cannot be found.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace BottomlessPit
{
    // Report infinite shelf life for items inside a pit.
    [HarmonyPatch]
    public static class Patch_CompRottable_TicksUntilRot
    {
        static MethodBase TargetMethod()
        {
            // Resolved by name with AccessTools, which also finds non-public methods.
            return AccessTools.Method(typeof(CompRottable), "TicksUntilRotAtCurrentTemp");
        }

        public static bool Prepare()
        {
            // A false result makes Harmony skip this class, so no patch is attempted against a
            // method that is absent.
            return AccessTools.Method(typeof(CompRottable), "TicksUntilRotAtCurrentTemp") != null;
        }

        [HarmonyPostfix]
        public static void Postfix(CompRottable __instance, ref int __result)
        {
            if (!BottomlessPitSettings.noRotEnabled)
                return;

            Map map = __instance.parent?.Map;
            if (map == null)
                return;

            Building_BottomlessPit pit = __instance.parent.Position.GetFirstThing<Building_BottomlessPit>(map);
            if (pit != null)
            {
                // Overwrites whatever vanilla computed, but only for things whose position cell
                // holds a pit.
                __result = int.MaxValue;
            }
        }
    }

    [HarmonyPatch(typeof(CompRottable), nameof(CompRottable.CompInspectStringExtra))]
    public static class Patch_CompRottable_InspectString
    {
        [HarmonyPostfix]
        public static void Postfix(CompRottable __instance, ref string __result)
        {
            if (!BottomlessPitSettings.noRotEnabled)
                return;

            Map map = __instance.parent?.Map;
            if (map == null)
                return;

            Building_BottomlessPit pit = __instance.parent.Position.GetFirstThing<Building_BottomlessPit>(map);
            if (pit != null)
            {
                // A null result drops the rot text for this item from the inspect string.
                __result = null;
            }
        }
    }

    [HarmonyPatch(typeof(Corpse), nameof(Corpse.DynamicDrawPhaseAt))]
    public static class Patch_Corpse_DynamicDrawPhaseAt
    {
        /// <summary>
        /// Unlike the Thing prefixes, this has no pit exemption, because a Corpse is never a
        /// Building_BottomlessPit.
        /// </summary>
        public static bool Prefix(Corpse __instance)
        {
            if (!BottomlessPitSettings.hideItemsEnabled)
                return true;

            Map map = __instance.Map;
            if (map == null)
                return true;

            Building_BottomlessPit pit = __instance.Position.GetFirstThing<Building_BottomlessPit>(map);
            return pit == null;
        }
    }
}
