using System.IO;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;
using static BottomlessPit.Tests.Game;

namespace BottomlessPit.Tests
{
    // One test a job of the mod, each on default settings and an empty map.
    public class JobTests
    {
        /// <summary>
        /// xUnit constructs a new instance for each test, so this runs before every test.
        /// </summary>
        private readonly Map map = Fresh();

        [Fact]
        public void ModLoadReadsSavedSettingsAndAppliesEveryPatch()
        {
            // The saved file held a limit of 30 and a multiplier of 2, which reached the defs.
            Assert.Equal((30, 100), (PitLimitAtStart, DeepSteelAtStart));
            // Counts the methods carrying a patch owned by the mod's Harmony id; nine are
            // expected.
            Assert.Equal(9, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("Galvifen.BottomlessPit")));
        }

        [Fact]
        public void SettingsWindowShowsEveryRowAndTakesInput()
        {
            Assert.Equal("Bottomless Pit Storage", PitMod.SettingsCategory());
            // Three pending inputs for one draw: the hide toggle flips from its default true to
            // false, and the first slider receives 24.9, which the test expects to end as 24.
            Listing_Standard.PendingToggle = "Hide stored items visually";
            Listing_Standard.PendingSlider = 1;
            Listing_Standard.PendingValue = 24.9f;
            Draw();
            Assert.Contains(Listing_Standard.Rows, r => r.StartsWith("[x] Items don't rot in pits"));
            Assert.Contains("Storage Pit (tier 1): 24 items per cell", Listing_Standard.Rows);
            // Expects four sliders in drawing order; Substring keeps only the "(min to max)" part
            // of each row.
            Assert.Equal(new[] { "(1 to 500)", "(1 to 1000)", "(1 to 99999)", "(0 to 5)" },
                Listing_Standard.Rows.Where(r => r.StartsWith("slider")).Select(r => r.Substring(r.IndexOf('('))));
            Assert.Contains("[Reset to Defaults]", Listing_Standard.Rows);
            Assert.Equal((false, 24), (BottomlessPitSettings.hideItemsEnabled, BottomlessPitSettings.pitStackLimit));

            // Every setting is moved off its default, then pressing Reset to Defaults during the
            // next draw must bring all six back.
            BottomlessPitSettings.noRotEnabled = false;
            (BottomlessPitSettings.pitStackLimit, BottomlessPitSettings.deepPitStackLimit) = (1, 1);
            (BottomlessPitSettings.endlessPitStackLimit, BottomlessPitSettings.upgradeCostMultiplier) = (1, 5f);
            Listing_Standard.PendingButton = "Reset to Defaults";
            Draw();
            Assert.Equal((true, true, 24, 100, 9999, 1f), (BottomlessPitSettings.noRotEnabled, BottomlessPitSettings.hideItemsEnabled,
                BottomlessPitSettings.pitStackLimit, BottomlessPitSettings.deepPitStackLimit, BottomlessPitSettings.endlessPitStackLimit, BottomlessPitSettings.upgradeCostMultiplier));
        }

        private static void Draw() => PitMod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));

        [Fact]
        public void ClosingTheWindowSavesAndAppliesTheSettings()
        {
            (BottomlessPitSettings.deepPitStackLimit, BottomlessPitSettings.upgradeCostMultiplier) = (300, 0.5f);
            // Per the asserts, WriteSettings also applies: the Deep limit becomes 300, and the
            // Endless first cost is 75 at multiplier 0.5, i.e. a base of 150.
            PitMod.WriteSettings();
            Assert.Equal((300, 75), (Def("BottomlessPit_Deep").building.maxItemsInCell, Def("BottomlessPit_Endless").costList[0].count));

            BottomlessPitSettings.ResetToDefaults();
            // Settings are static, so the loaded values land there even though the returned object
            // is dropped; after the reset, seeing 300 and 0.5 proves they came from the file.
            Reload();
            Assert.Equal((300, 0.5f), (BottomlessPitSettings.deepPitStackLimit, BottomlessPitSettings.upgradeCostMultiplier));
        }

        [Fact]
        public void ApplierScalesFromTheCachedBaseAndClampsToOne()
        {
            BottomlessPitSettings.endlessPitStackLimit = 5;
            BottomlessPitSettings.upgradeCostMultiplier = 1.5f;
            // Applying twice must give the same result as once: the Endless costs are 150 × 1.5 =
            // 225 and 100 × 1.5 = 150, whereas scaling the already-scaled values would give 337
            // and 225.
            BottomlessPitApplier.ApplySettings();
            BottomlessPitApplier.ApplySettings();
            Assert.Equal(5, Def("BottomlessPit_Endless").building.maxItemsInCell);
            Assert.Equal(new[] { 225, 150 }, Def("BottomlessPit_Endless").costList.Select(c => c.count));

            // A multiplier of 0 would give costs of 0; the expected 1 shows counts are clamped to
            // at least one.
            BottomlessPitSettings.upgradeCostMultiplier = 0f;
            BottomlessPitApplier.ApplySettings();
            Assert.Equal(new[] { 1, 1 }, Def("BottomlessPit_Deep").costList.Select(c => c.count));
        }

        [Fact]
        public void DefsHoldTheThreePitTiers()
        {
            foreach ((string name, int limit) in new[] { ("BottomlessPit", 24), ("BottomlessPit_Deep", 100), ("BottomlessPit_Endless", 9999) })
            {
                ThingDef def = Def(name);
                Assert.Equal((typeof(Building_BottomlessPit), limit), (def.thingClass, def.building.maxItemsInCell));
                Assert.True(def.BaseMaxHitPoints > 0);
                // A null path means ExtractTexture found no Textures/<texPath>.png under the def's
                // mod folder.
                Assert.NotNull(def.graphic.ExtractTexture().path);
            }
            Assert.Equal(new[] { "Steel", "WoodLog" }, Def("BottomlessPit_Endless").costList.Select(c => c.thingDef.defName));
        }

        [Fact]
        public void UpgradeConsumesAcrossStacksAndKeepsHealthFraction()
        {
            // The Deep upgrade costs 50 steel and 50 wood at multiplier 1; the steel is split 30 +
            // 40 over two stacks to check that consumption spans stacks.
            Thing pit = Spawn(map, "BottomlessPit", 1, 1);
            pit.HitPoints = 100;
            Thing steelA = Spawn(map, "Steel", 5, 5, 30);
            Thing steelB = Spawn(map, "Steel", 6, 5, 40);
            Thing wood = Spawn(map, "WoodLog", 7, 5, 60);
            // Drawing first caches each thing's graphic, so the check on graphicInt below shows
            // the upgrade clears the cache.
            map.mapDrawer.DrawMap();
            Command_Action upgrade = UpgradeOf(pit);
            Assert.Equal("Upgrade to Deep pit", upgrade.defaultLabel);
            Assert.Contains("Steel ×50  Wood ×50", upgrade.defaultDesc);
            Assert.EndsWith("PitDeep.png", upgrade.icon.path);

            upgrade.ProcessInput();
            // 175 hit points is the same fraction of the Deep maximum as 100 was of the first
            // tier's.
            Assert.Equal(("BottomlessPit_Deep", 175), (pit.def.defName, pit.HitPoints));
            // The 30-steel stack is used up and leaves the map, the 40 stack drops to 20 and the
            // wood drops from 60 to 10.
            Assert.Equal((null, 20, 10), (steelA.Map, steelB.stackCount, wood.stackCount));
            Assert.Null(Traverse.Create(pit).Field("graphicInt").GetValue());
            Assert.Contains((pit.Position, MapMeshFlagDefOf.Buildings), map.mapDrawer.dirty);
            // The pit must move from the first tier's def list to the Deep list, since
            // ListerThings files things by def.
            Assert.Equal((false, true), (map.listerThings.ThingsOfDef(Def("BottomlessPit")).Contains(pit), map.listerThings.ThingsOfDef(pit.def).Contains(pit)));
        }

        [Fact]
        public void ItemsInAPitDoNotRot()
        {
            Spawn(map, "BottomlessPit", 1, 1);
            CompRottable inPit = Rottable(Spawn(map, "MealSimple", 1, 1));
            CompRottable outside = Rottable(Spawn(map, "MealSimple", 2, 2));
            // One rare tick adds 250: 4 days is 240000 ticks, leaving 239750, which shows as 4.00
            // days; the meal in the pit cell must not progress at all.
            map.TickRare();
            Assert.Equal((0f, int.MaxValue, null), RotOf(inPit));
            Assert.Equal((250f, 239750, "Spoils in 4.00 days"), RotOf(outside));

            // With the setting off, the meal in the pit rots like the other one.
            BottomlessPitSettings.noRotEnabled = false;
            map.TickRare();
            Assert.Equal((250f, 239750, "Spoils in 4.00 days"), RotOf(inPit));
        }

        [Fact]
        public void ThingsInAPitAreHidden()
        {
            Spawn(map, "BottomlessPit", 1, 1);
            Spawn(map, "Steel", 1, 1, 7);
            Spawn(map, "Corpse_Human", 1, 1);
            Spawn(map, "Steel", 2, 2, 5);
            // Only the pit and the outside 5 steel are expected in each phase; the 7 steel and the
            // corpse in the pit cell are hidden, and Split drops the texture path.
            map.mapDrawer.DrawMap();
            Assert.Equal(new[] { "printed storage pit", "printed steel x5", "drawn storage pit", "drawn steel x5", "labelled storage pit", "labelled steel x5" },
                Thing.Drawn.Select(d => d.Split(" (")[0]));

            BottomlessPitSettings.hideItemsEnabled = false;
            map.mapDrawer.DrawMap();
            // Four things times three phases gives 12; the corpse's entry comes from its own body
            // override.
            Assert.Equal(12, Thing.Drawn.Count);
            Assert.Contains("drawn body of human corpse", Thing.Drawn);
        }

        [Fact]
        public void CopyFromNullLeavesTheSettingsUnchanged()
        {
            StorageSettings settings = new StorageSettings { Priority = StoragePriority.Critical };
            // A Paste before any Copy hands CopyFrom null; the test expects no exception and the
            // priority kept.
            settings.CopyFrom(null);
            Assert.Equal(StoragePriority.Critical, settings.Priority);
        }
    }

    // The rules and error paths that the jobs rest on.
    public class RuleTests
    {
        private readonly Map map = Fresh();

        [Fact]
        public void UpgradeWithAShortMaterialConsumesNothing()
        {
            Thing pit = Spawn(map, "BottomlessPit_Deep", 1, 1);
            Thing steel = Spawn(map, "Steel", 5, 5, 100);
            Thing wood = Spawn(map, "WoodLog", 6, 5, 200);
            UpgradeOf(pit).ProcessInput();
            // Deep to Endless needs 150 steel at multiplier 1 and only 100 is present, so one
            // rejection message is shown and neither stack changes.
            Assert.Equal("RejectInput: Not enough steel to upgrade (need 150, have 100).", Messages.Shown.Single());
            Assert.Equal(("BottomlessPit_Deep", 100, 200), (pit.def.defName, steel.stackCount, wood.stackCount));
            Assert.Empty(map.mapDrawer.dirty);
        }

        [Fact]
        public void TopTierOffersNoUpgrade()
        {
            Thing pit = Spawn(map, "BottomlessPit_Endless", 1, 1);
            // The top tier gets only the storage gizmos, with no Upgrade command.
            Assert.Equal(new[] { "Copy", "Paste" }, pit.GetGizmos().OfType<Command>().Select(g => g.defaultLabel));
        }

        [Fact]
        public void ThingsOffAnyMapRotAndDraw()
        {
            // The meal is never spawned, so rot progress and drawing must work without a map.
            ThingWithComps meal = (ThingWithComps)ThingMaker.MakeThing(Def("MealSimple"));
            meal.GetComp<CompRottable>().CompTickRare();
            Assert.Equal((250f, 239750, "Spoils in 4.00 days"), RotOf(Rottable(meal)));

            Thing.Drawn.Clear();
            meal.DrawNowAt();
            ThingMaker.MakeThing(Def("Corpse_Human")).DynamicDrawPhaseAt();
            Assert.Equal(2, Thing.Drawn.Count);
        }

        [Fact]
        public void AbsentSettingsKeysTakeTheirDefaults()
        {
            // The file now holds only pitStackLimit, so the two changed statics must come back as
            // their defaults, true and 1, on reload.
            File.WriteAllText(SettingsFile, "<ModSettings><pitStackLimit>7</pitStackLimit></ModSettings>");
            BottomlessPitSettings.hideItemsEnabled = false;
            BottomlessPitSettings.upgradeCostMultiplier = 3f;
            Reload();
            Assert.Equal((7, true, 1f), (BottomlessPitSettings.pitStackLimit, BottomlessPitSettings.hideItemsEnabled, BottomlessPitSettings.upgradeCostMultiplier));
        }
    }
}
