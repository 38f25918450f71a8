using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

// The mod's settings and patches are static, so every test shares one start-up and runs alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BottomlessPit.Tests
{
    // Does the game's part once: the mod folder (with a saved settings file) and the stand-in's
    // defs are loaded, BottomlessPitMod is constructed and the start-up classes run.
    public static class Game
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);
        public static readonly BottomlessPitMod PitMod;
        public static readonly int PitLimitAtStart, DeepSteelAtStart;

        static Game()
        {
            LoadedModManager.ConfigFolder = Path.Combine(Path.GetTempPath(), "pit-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(LoadedModManager.ConfigFolder);
            File.WriteAllText(SettingsFile, "<ModSettings><pitStackLimit>30</pitStackLimit><upgradeCostMultiplier>2</upgradeCostMultiplier></ModSettings>");
            LoadedModManager.LoadAll(Root, Path.Combine(Root, "stubs"));
            PitMod = LoadedModManager.ModHandles.OfType<BottomlessPitMod>().Single();
            PitLimitAtStart = Def("BottomlessPit").building.maxItemsInCell;
            DeepSteelAtStart = Def("BottomlessPit_Deep").costList[0].count;
        }

        public static string SettingsFile => LoadedModManager.SettingsPath(new DirectoryInfo(Root).Name, "BottomlessPitMod");

        private static string FindRoot(string dir) =>
            File.Exists(Path.Combine(dir, "About", "About.xml")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar)));

        public static ThingDef Def(string defName) => DefDatabase<ThingDef>.GetNamedSilentFail(defName);

        // Default settings pushed into the defs, no messages, and an empty map.
        public static Map Fresh()
        {
            BottomlessPitSettings.ResetToDefaults();
            BottomlessPitApplier.ApplySettings();
            Messages.Shown.Clear();
            return new Map();
        }

        // Reads the saved settings file again, as the next start does.
        public static void Reload() => LoadedModManager.ReadModSettings<BottomlessPitSettings>(PitMod.Content.FolderName, "BottomlessPitMod");

        public static Thing Spawn(Map map, string defName, int x, int z, int count = 1)
        {
            Thing thing = ThingMaker.MakeThing(Def(defName));
            thing.stackCount = count;
            return GenSpawn.Spawn(thing, new IntVec3(x, 0, z), map);
        }

        public static CompRottable Rottable(Thing t) => ((ThingWithComps)t).GetComp<CompRottable>();

        public static (float, int, string) RotOf(CompRottable r) => (r.RotProgress, r.TicksUntilRotAtCurrentTemp(), r.CompInspectStringExtra());

        public static Command_Action UpgradeOf(Thing pit) =>
            pit.GetGizmos().OfType<Command_Action>().SingleOrDefault(g => g.defaultLabel.StartsWith("Upgrade"));
    }
}
