/*
 * Entry point and settings for the mod. The constructor loads saved settings into static fields
 * and applies every Harmony patch in the assembly. The settings window edits those static fields
 * directly. The draw and rot toggles act at once because the patches read them on every call.
 * Limits and costs reach the defs only when WriteSettings saves and calls the applier. ExposeData
 * persists the fields, with defaults that match ResetToDefaults.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace BottomlessPit
{
    public class BottomlessPitMod : Mod
    {
        /// <summary>
        /// The values themselves are static on BottomlessPitSettings, so other code reads them
        /// through that type rather than through this instance.
        /// </summary>
        public static BottomlessPitSettings Settings;

        public BottomlessPitMod(ModContentPack content) : base(content)
        {
            // Loading runs ExposeData, which fills the static fields before the patches and the
            // applier read them.
            Settings = GetSettings<BottomlessPitSettings>();
            var harmony = new Harmony("Galvifen.BottomlessPit");
            // PatchAll applies every [HarmonyPatch] class in this assembly, including the rot,
            // draw and CopyFrom patches.
            harmony.PatchAll();
        }

        public override string SettingsCategory()
        {
            return "Bottomless Pit Storage";
        }

        public override void WriteSettings()
        {
            // Saving runs first, then ApplySettings pushes the new limits and costs into the live
            // defs.
            base.WriteSettings();
            BottomlessPitApplier.ApplySettings();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard list = new Listing_Standard();
            list.Begin(inRect);

            // ---- Gameplay ----
            list.Label("<color=#DD8822>━━━  Gameplay  ━━━</color>");
            list.CheckboxLabeled("Items don't rot in pits", ref BottomlessPitSettings.noRotEnabled,
                "When enabled, items stored in any pit tier never decay.");
            list.CheckboxLabeled("Hide stored items visually", ref BottomlessPitSettings.hideItemsEnabled,
                "When enabled, items are invisible inside the pit (they still exist and can be hauled).");

            list.Gap();

            // ---- Stack Limits ----
            list.Label("<color=#DD8822>━━━  Stack Limits  ━━━</color>");

            list.Label("Storage Pit (tier 1): " + BottomlessPitSettings.pitStackLimit + " items per cell");
            // The cast truncates the slider's float, so 24.9 becomes 24. The range of 1 to 500
            // keeps the limit positive.
            BottomlessPitSettings.pitStackLimit = (int)list.Slider(BottomlessPitSettings.pitStackLimit, 1f, 500f);

            list.Label("Deep Pit (tier 2): " + BottomlessPitSettings.deepPitStackLimit + " items per cell");
            BottomlessPitSettings.deepPitStackLimit = (int)list.Slider(BottomlessPitSettings.deepPitStackLimit, 1f, 1000f);

            list.Label("Bottomless Pit (tier 3): " + BottomlessPitSettings.endlessPitStackLimit + " items per cell");
            BottomlessPitSettings.endlessPitStackLimit = (int)list.Slider(BottomlessPitSettings.endlessPitStackLimit, 1f, 99999f);

            list.Gap();

            // ---- Upgrade Costs ----
            list.Label("<color=#DD8822>━━━  Upgrades  ━━━</color>");
            list.Label("Upgrade cost multiplier: " + BottomlessPitSettings.upgradeCostMultiplier.ToString("F2") + "x");
            // A multiplier of 0 is allowed here, but the applier clamps each cost to at least 1.
            BottomlessPitSettings.upgradeCostMultiplier = list.Slider(BottomlessPitSettings.upgradeCostMultiplier, 0f, 5f);

            list.Gap();

            if (list.ButtonText("Reset to Defaults"))
            {
                // This changes only the in-memory fields; the defs are updated when WriteSettings
                // next runs.
                BottomlessPitSettings.ResetToDefaults();
            }

            list.End();
        }
    }

    public class BottomlessPitSettings : ModSettings
    {
        /// <summary>
        /// These initial values, the Look defaults and ResetToDefaults all hold the same numbers
        /// and must be kept in step.
        /// </summary>
        public static bool noRotEnabled = true;
        public static bool hideItemsEnabled = true;
        public static int pitStackLimit = 24;
        public static int deepPitStackLimit = 100;
        public static int endlessPitStackLimit = 9999;
        public static float upgradeCostMultiplier = 1f;

        public override void ExposeData()
        {
            base.ExposeData();
            // The string is the saved key, and the last argument is used when that key is absent
            // from the saved file.
            Scribe_Values.Look(ref noRotEnabled, "noRotEnabled", true);
            Scribe_Values.Look(ref hideItemsEnabled, "hideItemsEnabled", true);
            Scribe_Values.Look(ref pitStackLimit, "pitStackLimit", 24);
            Scribe_Values.Look(ref deepPitStackLimit, "deepPitStackLimit", 100);
            Scribe_Values.Look(ref endlessPitStackLimit, "endlessPitStackLimit", 9999);
            Scribe_Values.Look(ref upgradeCostMultiplier, "upgradeCostMultiplier", 1f);
        }

        public static void ResetToDefaults()
        {
            noRotEnabled = true;
            hideItemsEnabled = true;
            pitStackLimit = 24;
            deepPitStackLimit = 100;
            endlessPitStackLimit = 9999;
            upgradeCostMultiplier = 1f;
        }
    }
}
