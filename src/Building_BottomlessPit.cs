/*
 * A storage building that can be upgraded in place to the next pit tier. GetGizmos finds the next
 * tier through UpgradeMap and adds a command whose text comes from BuildUpgradeDesc. Its action
 * checks the materials, removes them from the map, swaps the building's def while keeping its
 * health fraction, and forces the graphic and map mesh to rebuild. Costs are read from the next
 * def's costList at click time, so they reflect whatever the applier last wrote.
 */
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace BottomlessPit
{
    public class Building_BottomlessPit : Building_Storage
    {
        /// <summary>
        /// The tier chain. The last tier has no key, so it shows no upgrade button.
        /// </summary>
        private static readonly Dictionary<string, string> UpgradeMap = new Dictionary<string, string>
        {
            { "BottomlessPit",      "BottomlessPit_Deep" },
            { "BottomlessPit_Deep", "BottomlessPit_Endless" }
        };

        private string BuildUpgradeDesc(ThingDef nextDef)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Upgrade this pit to a ").Append(nextDef.LabelCap).Append(".");

            sb.Append("\n\nCost: ");
            // A costList takes precedence; the stuff count appears only when the def has no
            // costList.
            if (nextDef.costList != null)
            {
                foreach (ThingDefCountClass cost in nextDef.costList)
                {
                    sb.Append(cost.thingDef.LabelCap).Append(" ×").Append(cost.count).Append("  ");
                }
            }
            else if (nextDef.costStuffCount > 0)
            {
                sb.Append(nextDef.costStuffCount).Append(" stuff");
            }

            sb.Append("\n\nMaterials are consumed immediately. Stored items remain inside.");
            return sb.ToString();
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo g in base.GetGizmos())
                yield return g;

            // At the top tier, or for any def not in the map, only the base gizmos are returned.
            if (!UpgradeMap.TryGetValue(def.defName, out string nextDefName))
                yield break;

            ThingDef nextDef = DefDatabase<ThingDef>.GetNamedSilentFail(nextDefName);
            // If the next tier's def is not loaded, no button is offered.
            if (nextDef == null)
                yield break;

            Command_Action upgradeCmd = new Command_Action
            {
                defaultLabel = "Upgrade to " + nextDef.LabelCap,
                defaultDesc = BuildUpgradeDesc(nextDef),
                icon = nextDef.graphic.ExtractTexture(),
                action = delegate
                {
                    Map map = Map;

                    // A next tier with no costList is upgraded for free.
                    if (nextDef.costList != null)
                    {
                        foreach (ThingDefCountClass cost in nextDef.costList)
                        {
                            // Every cost is checked before any is consumed, so a single short
                            // material aborts the upgrade with nothing lost. The check counts the
                            // same things of that def on the map that the removal below walks.
                            int available = 0;
                            foreach (Thing t in map.listerThings.ThingsOfDef(cost.thingDef))
                                available += t.stackCount;
                            if (available < cost.count)
                            {
                                Messages.Message(
                                    "Not enough " + cost.thingDef.label + " to upgrade (need " + cost.count + ", have " + available + ").",
                                    MessageTypeDefOf.RejectInput, false);
                                return;
                            }
                        }

                        foreach (ThingDefCountClass cost in nextDef.costList)
                        {
                            int remaining = cost.count;
                            // The list is copied because Destroy removes things from the lister's
                            // list while it is being iterated.
                            foreach (Thing t in new List<Thing>(map.listerThings.ThingsOfDef(cost.thingDef)))
                            {
                                if (remaining <= 0) break;
                                // Needing 75 with stacks of 50 and 40: the first stack is
                                // destroyed whole (25 left), then the second is reduced to 15.
                                int take = Mathf.Min(remaining, t.stackCount);
                                remaining -= take;
                                if (take >= t.stackCount)
                                    t.Destroy(DestroyMode.Vanish);
                                else
                                    t.stackCount -= take;
                            }
                        }
                    }

                    // Preserve HP fraction across upgrade
                    float oldHpFraction = (float)HitPoints / MaxHitPoints;

                    // Swap def and reset stuff; the lister keeps things by def, so the pit leaves
                    // it under the old def and comes back under the new one.
                    map.listerThings.Remove(this);
                    def = nextDef;
                    map.listerThings.Add(this);
                    // The def was swapped just above, so MaxHitPoints on the next line already
                    // reads the new tier's value.
                    SetStuffDirect(null);

                    // Going from 150/300 to a new maximum of 500 keeps a fraction of 0.5, giving
                    // 250. The clamp keeps a badly damaged pit from rounding down to 0 hit points.
                    HitPoints = Mathf.Max(1, Mathf.RoundToInt(oldHpFraction * MaxHitPoints));

                    // Force graphic to rebuild from new def
                    Traverse.Create(this).Field("graphicInt").SetValue(null);

                    // Force visual refresh
                    foreach (IntVec3 cell in this.OccupiedRect().Cells)
                        map.mapDrawer.MapMeshDirty(cell, MapMeshFlagDefOf.Buildings);
                }
            };

            yield return upgradeCmd;
        }
    }
}
