/*
 * Sets up the pit tiers once at startup. It first records the base material costs of the two
 * upgraded tiers, then writes each tier's items-per-cell limit and scaled upgrade costs into the
 * loaded building definitions. ApplySettings can run again later, for example when settings are
 * saved. It always scales from the recorded base counts, so repeated calls never multiply an
 * already scaled cost.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BottomlessPit
{
    /// <summary>
    /// Applies settings on game start (maxItemsInCell overrides).
    /// Cost multiplier is applied live — upgrades read costs at click time.
    /// </summary>
    [StaticConstructorOnStartup]
    public static class BottomlessPitApplier
    {
        // Store original costs so we can multiply from the base, not infinitely
        private static readonly Dictionary<string, List<(ThingDef def, int count)>> OriginalCosts =
            new Dictionary<string, List<(ThingDef, int)>>();

        /// <summary>
        /// Caching must come before ApplySettings, because ApplySettings overwrites the counts in
        /// costList in place. If the order were reversed, the cache would hold already scaled
        /// values.
        /// </summary>
        static BottomlessPitApplier()
        {
            // Cache original upgrade costs before we modify them
            foreach (string defName in new[] { "BottomlessPit_Deep", "BottomlessPit_Endless" })
            {
                ThingDef def = DefDatabase<ThingDef>.GetNamedSilentFail(defName);
                // A tier whose def is missing or has no costList gets no cache entry, so
                // ApplySettings never rescales it.
                if (def?.costList != null)
                {
                    var costs = new List<(ThingDef, int)>();
                    foreach (var cost in def.costList)
                    {
                        // Only the int count is stored, not the cost entry itself, because those
                        // entries are mutated later and would lose the base value.
                        costs.Add((cost.thingDef, cost.count));
                    }
                    OriginalCosts[defName] = costs;
                }
            }

            ApplySettings();
        }

        public static void ApplySettings()
        {
            SetStackLimit("BottomlessPit", BottomlessPitSettings.pitStackLimit);
            SetStackLimit("BottomlessPit_Deep", BottomlessPitSettings.deepPitStackLimit);
            SetStackLimit("BottomlessPit_Endless", BottomlessPitSettings.endlessPitStackLimit);

            // Apply upgrade cost multiplier from the ORIGINAL costs (not current, to avoid compounding)
            foreach (var kvp in OriginalCosts)
            {
                ThingDef def = DefDatabase<ThingDef>.GetNamedSilentFail(kvp.Key);
                if (def?.costList != null)
                {
                    // Pairs cached and live costs by index, stopping at the shorter list, so it
                    // relies on the costList order staying the same.
                    for (int i = 0; i < def.costList.Count && i < kvp.Value.Count; i++)
                    {
                        // For a base of 50 and a multiplier of 1.5 the cost is 75. For a base of 3
                        // and a multiplier of 0.1, 0.3 rounds to 0 and is then clamped to 1, so a
                        // cost never drops to zero.
                        def.costList[i].count = Mathf.Max(1, Mathf.RoundToInt(kvp.Value[i].count * BottomlessPitSettings.upgradeCostMultiplier));
                    }
                }
            }
        }

        private static void SetStackLimit(string defName, int limit)
        {
            ThingDef def = DefDatabase<ThingDef>.GetNamedSilentFail(defName);
            // Unknown defs and defs without a building section are skipped without any message.
            if (def?.building != null)
            {
                def.building.maxItemsInCell = limit;
            }
        }
    }
}
