// Stand-in for the part of the game's RimWorld namespace that the mod calls: it does the game's
// work for those members only, so the mod can run where the game is not installed.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public enum StoragePriority { Unstored, Low, Normal, Preferred, Important, Critical }

    public class StorageSettings
    {
        public StoragePriority Priority = StoragePriority.Normal;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyFrom(StorageSettings other)
        {
            Priority = other.Priority;
        }
    }

    public class Building_Storage : Building
    {
        // Before anything was copied the clipboard is empty, so Paste hands CopyFrom null.
        private static StorageSettings clipboard;
        public StorageSettings settings = new StorageSettings();

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo g in base.GetGizmos())
                yield return g;
            yield return new Command_Action { defaultLabel = "Copy", action = () => (clipboard = new StorageSettings()).CopyFrom(settings) };
            yield return new Command_Action { defaultLabel = "Paste", action = () => settings.CopyFrom(clipboard) };
        }
    }

    public class CompRottable : ThingComp
    {
        public float RotProgress;
        private int TicksToRot => (int)(parent.def.daysToRotStart * 60000f);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void CompTickRare() => RotProgress += 250f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int TicksUntilRotAtCurrentTemp() => Math.Max(0, TicksToRot - (int)RotProgress);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string CompInspectStringExtra() =>
            RotProgress >= TicksToRot ? "Rotten" : "Spoils in " + (TicksUntilRotAtCurrentTemp() / 60000f).ToString("0.00") + " days";
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }
}
