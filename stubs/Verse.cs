// Stand-in for the part of the game's Verse namespace that the mod calls: it does the game's work
// for those members only, so the mod can run where the game is not installed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute { }

    public class ModContentPack
    {
        public string RootDir;
        public readonly List<Assembly> assemblies = new List<Assembly>();
        public string FolderName => new DirectoryInfo(RootDir).Name;
    }

    public abstract class Mod
    {
        private ModSettings modSettings;
        public ModContentPack Content { get; }
        public Mod(ModContentPack content) => Content = content;

        public T GetSettings<T>() where T : ModSettings, new() =>
            (T)(modSettings ?? (modSettings = LoadedModManager.ReadModSettings<T>(Content.FolderName, GetType().Name)));

        public virtual void WriteSettings()
        {
            if (modSettings != null)
                LoadedModManager.WriteModSettings(Content.FolderName, GetType().Name, modSettings);
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }
        public virtual string SettingsCategory() => "";
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData() { }
    }

    // ExposeData runs with one of these set: the node it saves into or the node it loads from.
    public static class Scribe_Values
    {
        internal static XElement saveTo, loadFrom;

        /// <summary>
        /// Saving writes every value here, even one equal to defaultValue; the game's Look skips
        /// such a value unless forceSave is set, a parameter this stub does not have.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (saveTo != null)
                saveTo.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            else if (loadFrom != null)
            {
                XElement node = loadFrom.Element(label);
                value = node == null ? defaultValue : (T)Convert.ChangeType(node.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    // The game's start-up: load the mod folders' assemblies and defs, construct each Mod
    // subclass, then run each [StaticConstructorOnStartup] class.
    public static class LoadedModManager
    {
        public static string ConfigFolder = "Config";
        public static readonly List<Mod> ModHandles = new List<Mod>();

        public static void LoadAll(params string[] modFolders)
        {
            List<ModContentPack> packs = modFolders.Select(f => new ModContentPack { RootDir = f }).ToList();
            foreach (ModContentPack pack in packs)
            {
                string dir = Path.Combine(pack.RootDir, "Assemblies");
                if (Directory.Exists(dir))
                    pack.assemblies.AddRange(Directory.GetFiles(dir, "*.dll").Select(Assembly.LoadFrom));
            }
            DefLoader.LoadDefs(packs);
            foreach (ModContentPack pack in packs)
                foreach (Type type in pack.assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Mod))))
                    ModHandles.Add((Mod)Activator.CreateInstance(type, pack));
            foreach (Type type in packs.SelectMany(p => p.assemblies).SelectMany(a => a.GetTypes()))
                if (type.IsDefined(typeof(StaticConstructorOnStartupAttribute), false))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        public static string SettingsPath(string modIdentifier, string modHandleName) =>
            Path.Combine(ConfigFolder, "Mod_" + modIdentifier + "_" + modHandleName + ".xml");

        public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
        {
            T settings = new T();
            string path = SettingsPath(modIdentifier, modHandleName);
            if (File.Exists(path))
                Expose(null, XDocument.Load(path).Root, settings);
            return settings;
        }

        public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings)
        {
            XElement root = new XElement("ModSettings");
            Expose(root, null, settings);
            Directory.CreateDirectory(ConfigFolder);
            root.Save(SettingsPath(modIdentifier, modHandleName));
        }

        private static void Expose(XElement saveTo, XElement loadFrom, ModSettings settings)
        {
            (Scribe_Values.saveTo, Scribe_Values.loadFrom) = (saveTo, loadFrom);
            try { settings.ExposeData(); }
            finally { Scribe_Values.saveTo = Scribe_Values.loadFrom = null; }
        }
    }

    // Reads the ThingDefs of each mod folder's Defs/*.xml. A ParentName fills the elements a def
    // leaves out; costList entries resolve once every def is read.
    internal static class DefLoader
    {
        public static void LoadDefs(List<ModContentPack> packs)
        {
            var nodes = new List<(XElement node, ModContentPack pack)>();
            foreach (ModContentPack pack in packs)
            {
                string dir = Path.Combine(pack.RootDir, "Defs");
                if (Directory.Exists(dir))
                    foreach (string file in Directory.GetFiles(dir, "*.xml", SearchOption.AllDirectories))
                        nodes.AddRange(XDocument.Load(file).Root.Elements("ThingDef").Select(x => (x, pack)));
            }
            var named = nodes.Where(n => n.node.Attribute("Name") != null).ToDictionary(n => (string)n.node.Attribute("Name"), n => n.node);
            var costs = new List<(ThingDef def, XElement list)>();
            foreach (var (node, pack) in nodes.Where(n => (string)n.node.Attribute("Abstract") != "True"))
            {
                XElement x = Inherit(node, named);
                string texPath = (string)x.Element("graphicData")?.Element("texPath");
                string thingClass = (string)x.Element("thingClass");
                XElement building = x.Element("building");
                ThingDef def = new ThingDef
                {
                    defName = (string)x.Element("defName"),
                    label = (string)x.Element("label"),
                    BaseMaxHitPoints = (int?)x.Element("statBases")?.Element("MaxHitPoints") ?? 0,
                    costStuffCount = (int?)x.Element("costStuffCount") ?? 0,
                    daysToRotStart = (float?)x.Descendants("daysToRotStart").FirstOrDefault() ?? 0f,
                    graphic = texPath == null ? null : new Graphic { texPath = texPath, mod = pack },
                    building = building == null ? null : new BuildingProperties { maxItemsInCell = (int?)building.Element("maxItemsInCell") ?? 1 }
                };
                if (thingClass != null)
                    def.thingClass = AppDomain.CurrentDomain.GetAssemblies()
                        .Select(a => a.GetType(thingClass))
                        .FirstOrDefault(t => t != null) ?? throw new InvalidDataException("No thingClass " + thingClass + " for " + def.defName);
                if (x.Element("costList") != null)
                    costs.Add((def, x.Element("costList")));
                DefDatabase<ThingDef>.Add(def);
            }
            foreach (var (def, list) in costs)
                def.costList = list.Elements().Select(e => new ThingDefCountClass { thingDef = DefDatabase<ThingDef>.GetNamedSilentFail(e.Name.LocalName), count = (int)e }).ToList();
        }

        private static XElement Inherit(XElement node, Dictionary<string, XElement> named)
        {
            string parentName = (string)node.Attribute("ParentName");
            if (parentName == null || !named.TryGetValue(parentName, out XElement parent))
                return node;
            XElement merged = new XElement(node);
            foreach (XElement e in Inherit(parent, named).Elements())
                if (merged.Element(e.Name) == null)
                    merged.Add(e);
            return merged;
        }
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();
        public static IEnumerable<T> AllDefs => defs.Values;
        public static void Add(T def) => defs[def.defName] = def;
        public static T GetNamedSilentFail(string defName) => defName != null && defs.TryGetValue(defName, out T def) ? def : null;
    }

    public class Def
    {
        public string defName, label;
        public string LabelCap => string.IsNullOrEmpty(label) ? label : char.ToUpper(label[0]) + label.Substring(1);
    }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public Graphic graphic;
        public int BaseMaxHitPoints, costStuffCount;
        public BuildingProperties building;
        public List<ThingDefCountClass> costList;
        // Above zero, things of this def get a CompRottable.
        public float daysToRotStart;
    }

    public class BuildingProperties { public int maxItemsInCell = 1; }

    public class ThingDefCountClass
    {
        public ThingDef thingDef;
        public int count;
    }

    public class Graphic
    {
        public string texPath;
        public ModContentPack mod;

        public Texture2D ExtractTexture()
        {
            string file = Path.Combine(mod?.RootDir ?? "", "Textures", texPath + ".png");
            if (File.Exists(file))
                return new Texture2D { path = file };
            Console.WriteLine("Could not load Texture2D at '" + texPath + "'");
            return new Texture2D();
        }
    }

    public class MapMeshFlagDef : Def { }

    public static class MapMeshFlagDefOf { public static MapMeshFlagDef Buildings = new MapMeshFlagDef { defName = "Buildings" }; }

    public class MessageTypeDef : Def { }

    public static class Messages
    {
        // Every message shown, oldest first, as "type: text".
        public static readonly List<string> Shown = new List<string>();
        /// <summary>
        /// The historical flag is ignored and nothing appears on screen; the call only records the
        /// text in Shown.
        /// </summary>
        public static void Message(string text, MessageTypeDef def, bool historical = true) => Shown.Add(def.defName + ": " + text);
    }

    // The settings window: each row drawn goes to Rows, and the one input the caller set
    // (a toggle, a slider value or a button press) is taken by the row it meets.
    public class Listing_Standard
    {
        public static readonly List<string> Rows = new List<string>();
        public static string PendingToggle, PendingButton;
        public static int PendingSlider;
        public static float PendingValue;
        private int sliders;

        /// <summary>
        /// The rect is ignored and no GUI is drawn; the game's Begin lays the listing out inside
        /// it.
        /// </summary>
        public void Begin(Rect rect) => Rows.Clear();
        public void End() { }
        public void Label(string label) => Rows.Add(Regex.Replace(label, "<[^>]*>", ""));
        public void Gap(float gapHeight = 12f) => Rows.Add("");

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            if (label == PendingToggle)
            {
                checkOn = !checkOn;
                PendingToggle = null;
            }
            Rows.Add("[" + (checkOn ? "x" : " ") + "] " + label + " - " + tooltip);
        }

        public float Slider(float val, float min, float max)
        {
            if (++sliders == PendingSlider)
            {
                val = Math.Max(min, Math.Min(max, PendingValue));
                PendingSlider = 0;
            }
            Rows.Add("slider " + sliders + ": " + val.ToString(CultureInfo.InvariantCulture) + " (" + min + " to " + max + ")");
            return val;
        }

        public bool ButtonText(string label)
        {
            Rows.Add("[" + label + "]");
            if (label != PendingButton)
                return false;
            PendingButton = null;
            return true;
        }
    }

    public abstract class Gizmo { }

    public class Command : Gizmo
    {
        public string defaultLabel, defaultDesc;
        public Texture2D icon;
        public virtual void ProcessInput() { }
    }

    public class Command_Action : Command
    {
        public Action action;
        public override void ProcessInput() => action();
    }

    public enum DestroyMode { Vanish }

    public struct IntVec3
    {
        public int x, y, z;
        public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
        public override string ToString() => "(" + x + ", " + y + ", " + z + ")";
    }

    // Every thing here covers one cell.
    public struct CellRect
    {
        public IntVec3 min;
        public IEnumerable<IntVec3> Cells => new[] { min };
    }

    public static class GenAdj
    {
        public static CellRect OccupiedRect(this Thing t) => new CellRect { min = t.Position };
    }

    public static class GridsUtility
    {
        public static T GetFirstThing<T>(this IntVec3 c, Map map) where T : Thing =>
            map.listerThings.AllThings.OfType<T>().FirstOrDefault(t => t.Position.Equals(c));
    }

    public class Thing
    {
        // Every draw, oldest first, as "<what> <label> (<texPath>)".
        public static readonly List<string> Drawn = new List<string>();
        public ThingDef def;
        public int stackCount = 1, HitPoints;
        internal Map mapInt;
        internal IntVec3 positionInt;
        private ThingDef stuffInt;
        private Graphic graphicInt;

        public Map Map => mapInt;
        public IntVec3 Position => positionInt;
        public int MaxHitPoints => def.BaseMaxHitPoints;
        public Graphic Graphic => graphicInt ?? (graphicInt = def.graphic);
        public string Label => def.label + (stackCount > 1 ? " x" + stackCount : "");

        /// <summary>
        /// In the game, Destroy also despawns a spawned thing and marks it destroyed; this stub
        /// only takes it off its map's lister and clears the map, leaving Position as it was.
        /// </summary>
        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            mapInt?.listerThings.Remove(this);
            mapInt = null;
        }

        public void SetStuffDirect(ThingDef newStuff) => stuffInt = newStuff;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Print() => Report("printed");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void DrawGUIOverlay() => Report("labelled");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void DrawNowAt() => Report("drawn now");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void DynamicDrawPhaseAt() => Report("drawn");

        protected void Report(string what) => Drawn.Add(what + " " + Label + (Graphic == null ? "" : " (" + Graphic.texPath + ")"));

        public virtual IEnumerable<Gizmo> GetGizmos() => Enumerable.Empty<Gizmo>();
    }

    public class ThingWithComps : Thing
    {
        public readonly List<ThingComp> comps = new List<ThingComp>();
        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
    }

    public abstract class ThingComp
    {
        public ThingWithComps parent;
        public virtual void CompTickRare() { }
        public virtual string CompInspectStringExtra() => null;
    }

    public class Building : ThingWithComps { }

    public class Corpse : ThingWithComps
    {
        // A corpse draws its body through its own override, which does not reach Thing's.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DynamicDrawPhaseAt() => Report("drawn body of");
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def)
        {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.HitPoints = def.BaseMaxHitPoints;
            // The game builds a thing's comps from the comp properties its def lists; this stub
            // adds no comp other than a CompRottable.
            if (thing is ThingWithComps withComps && def.daysToRotStart > 0f)
                withComps.comps.Add(new CompRottable { parent = withComps });
            return thing;
        }
    }

    public static class GenSpawn
    {
        /// <summary>
        /// The game's Spawn also runs the thing's SpawnSetup and registers it in the map's grids;
        /// here only position, map and listerThings are set, so no SpawnSetup override runs.
        /// </summary>
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map)
        {
            thing.positionInt = loc;
            thing.mapInt = map;
            map.listerThings.Add(thing);
            return thing;
        }
    }

    public class Map
    {
        public readonly ListerThings listerThings = new ListerThings();
        public readonly MapDrawer mapDrawer;

        public Map()
        {
            mapDrawer = new MapDrawer(this);
        }

        // One rare tick (250 game ticks) reaches every comp of every thing on the map.
        public void TickRare()
        {
            foreach (ThingWithComps thing in listerThings.AllThings.OfType<ThingWithComps>().ToList())
                thing.comps.ForEach(c => c.CompTickRare());
        }
    }

    // Also kept by the def each thing had when added.
    public class ListerThings
    {
        public readonly List<Thing> AllThings = new List<Thing>();
        private readonly Dictionary<ThingDef, List<Thing>> byDef = new Dictionary<ThingDef, List<Thing>>();

        public List<Thing> ThingsOfDef(ThingDef def) =>
            byDef.TryGetValue(def, out List<Thing> list) ? list : (byDef[def] = new List<Thing>());

        public void Add(Thing t)
        {
            AllThings.Add(t);
            ThingsOfDef(t.def).Add(t);
        }

        public void Remove(Thing t)
        {
            AllThings.Remove(t);
            ThingsOfDef(t.def).Remove(t);
        }
    }

    public class MapDrawer
    {
        private readonly Map map;
        // Cells whose mesh must be rebuilt, with the layer, oldest first.
        public readonly List<(IntVec3 cell, MapMeshFlagDef flag)> dirty = new List<(IntVec3, MapMeshFlagDef)>();
        public MapDrawer(Map map) => this.map = map;
        public void MapMeshDirty(IntVec3 loc, MapMeshFlagDef dirtyFlags) => dirty.Add((loc, dirtyFlags));

        // One frame: print every thing into the map mesh, draw the dynamic things, then the labels.
        public void DrawMap()
        {
            Thing.Drawn.Clear();
            dirty.Clear();
            List<Thing> things = map.listerThings.AllThings.ToList();
            things.ForEach(t => t.Print());
            things.ForEach(t => t.DynamicDrawPhaseAt());
            things.ForEach(t => t.DrawGUIOverlay());
        }
    }
}
