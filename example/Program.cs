// Does the game's part on the stand-in of stubs/: loads the mod folder with the stand-in's defs,
// constructs the mod and runs its start-up class, then acts as the player, one command a line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

// Reads commands from standard input until it ends and dispatches on the first word; later words
// give a cell as x then z, a count or a label. The window commands store at most one pending input
// on Listing_Standard and then redraw the mod's settings, so the row that matches takes it, and
// close saves through WriteSettings. The map commands all act on the single Map made at start,
// whose listerThings holds whatever was spawned. Parse and lookup failures print their message and
// the loop goes on.
string root = Directory.GetCurrentDirectory();
// A first argument names another settings folder; without one, settings go to Config under the
// working directory.
LoadedModManager.ConfigFolder = args.Length > 0 ? args[0] : Path.Combine(root, "Config");
// The working directory is loaded as the mod folder and its stubs subfolder as a second folder,
// whose Defs supply things such as Steel; LoadAll also constructs the Mod subclasses it finds and
// runs the start-up classes.
LoadedModManager.LoadAll(root, Path.Combine(root, "stubs"));
// Single throws unless exactly one Mod subclass was found across both folders.
Mod mod = LoadedModManager.ModHandles.Single();
Map map = new Map();
Console.WriteLine("Loaded " + mod.SettingsCategory() + ", settings in " + LoadedModManager.ConfigFolder);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Runs of spaces are dropped, so a blank line leaves w empty and FirstOrDefault gives null,
    // which case null ignores.
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string rest = string.Join(" ", w.Skip(1));
    try
    {
        switch (w.FirstOrDefault())
        {
            case null:
                break;
            // Each of these redraws the whole settings window once; toggle, button and slider
            // first set their pending input, which the matching row consumes during the draw, e.g.
            // "toggle Hide stored items visually" flips that checkbox.
            case "window":
            case "toggle":
            case "slider":
            case "button":
                if (w[0] == "toggle")
                    Listing_Standard.PendingToggle = rest;
                if (w[0] == "button")
                    Listing_Standard.PendingButton = rest;
                if (w[0] == "slider")
                    (Listing_Standard.PendingSlider, Listing_Standard.PendingValue) = (int.Parse(w[1]), float.Parse(w[2], CultureInfo.InvariantCulture));
                mod.DoSettingsWindowContents(new Rect(0f, 0f, 860f, 640f));
                Listing_Standard.Rows.ForEach(Console.WriteLine);
                break;
            case "close":
                // WriteSettings saves only when the mod already fetched its settings through
                // GetSettings.
                mod.WriteSettings();
                Console.WriteLine("Window closed, settings saved.");
                break;
            case "tiers":
                // Lists the defs whose defName starts with BottomlessPit; a def with no costList
                // prints an empty cost.
                foreach (ThingDef def in DefDatabase<ThingDef>.AllDefs.Where(d => d.defName.StartsWith("BottomlessPit")))
                    Console.WriteLine(def.defName + ": " + def.building.maxItemsInCell + " items per cell, cost "
                        + string.Join(", ", def.costList?.Select(c => c.count + " " + c.thingDef.label) ?? new string[0]));
                break;
            case "spawn":
                // spawn DEF X Z [COUNT]: an unknown def becomes an ArgumentException, reported
                // below, and the count defaults to 1.
                Thing thing = ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamedSilentFail(w[1]) ?? throw new ArgumentException("Unknown def: " + w[1]));
                thing.stackCount = w.Length > 4 ? int.Parse(w[4]) : 1;
                GenSpawn.Spawn(thing, Cell(w, 2), map);
                Console.WriteLine("Spawned " + thing.Label + " at " + thing.Position);
                break;
            case "damage":
                // damage X Z AMOUNT subtracts from the first Building in that cell; no lower bound
                // is applied here.
                Building hit = At<Building>(w);
                hit.HitPoints -= int.Parse(w[3]);
                Console.WriteLine(hit.HitPoints + " hit points");
                break;
            case "gizmos":
                foreach (Command c in At<Building>(w).GetGizmos().OfType<Command>())
                    Console.WriteLine(c.defaultLabel + " | " + c.defaultDesc?.Replace("\n", " ") + " | icon: " + (c.icon == null ? "none" : c.icon.path ?? "missing"));
                break;
            case "click":
                // click X Z LABEL: the label is every word after the cell and matches the first
                // gizmo whose label starts with it, ignoring case, so "click 1 1 upgrade" finds
                // "Upgrade to Deep pit".
                string label = string.Join(" ", w.Skip(3));
                Command gizmo = At<Building>(w).GetGizmos().OfType<Command>().FirstOrDefault(c => c.defaultLabel.StartsWith(label, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException("No gizmo " + label);
                // Both lists are shared and only grow, so they are emptied first to print just
                // what this click produced.
                Messages.Shown.Clear();
                map.mapDrawer.dirty.Clear();
                gizmo.ProcessInput();
                Messages.Shown.ForEach(m => Console.WriteLine("Message: " + m));
                map.mapDrawer.dirty.ForEach(d => Console.WriteLine("Map mesh dirty at " + d.cell + " (" + d.flag.defName + ")"));
                break;
            case "tick":
                for (int i = 0, ticks = int.Parse(w[1]); i < ticks; i++)
                    map.TickRare();
                break;
            case "cell":
                IntVec3 cell = Cell(w);
                foreach (Thing t in map.listerThings.AllThings.Where(t => t.Position.Equals(cell)))
                {
                    CompRottable rot = (t as ThingWithComps)?.GetComp<CompRottable>();
                    Console.WriteLine(t.Label + " (" + t.def.defName + ", " + t.HitPoints + "/" + t.MaxHitPoints + " hp)"
                        + (t is Building_Storage s ? ", priority " + s.settings.Priority : "")
                        + (rot == null ? "" : ", inspect: " + rot.CompInspectStringExtra() + ", ticks until rot: " + rot.TicksUntilRotAtCurrentTemp()));
                }
                break;
            case "priority":
                // priority X Z NAME: the name matches ignoring case, and an unknown name throws
                // ArgumentException, which the loop reports.
                At<Building_Storage>(w).settings.Priority = Enum.Parse<StoragePriority>(w[3], true);
                break;
            case "draw":
                map.mapDrawer.DrawMap();
                Thing.Drawn.ForEach(Console.WriteLine);
                break;
            default:
                Console.WriteLine("Unknown command: " + w[0]);
                break;
        }
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
    {
        Console.WriteLine(e.Message);
    }
}

// Reads x and z from w[at] and w[at + 1] with y fixed at 0: "cell 3 4" gives (3, 0, 4).
IntVec3 Cell(string[] w, int at = 1) => new IntVec3(int.Parse(w[at]), 0, int.Parse(w[at + 1]));

// Takes the cell from w[1] and w[2] and returns the first thing of type T there; when there is
// none it throws an ArgumentException naming the type and the cell.
T At<T>(string[] w) where T : Thing => Cell(w).GetFirstThing<T>(map) ?? throw new ArgumentException("No " + typeof(T).Name + " at " + Cell(w));
