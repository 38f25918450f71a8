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
        private readonly Map map = Fresh();

        [Fact]
        public void ModLoadReadsSavedSettingsAndAppliesEveryPatch()
        {
            // The saved file held a limit of 30 and a multiplier of 2, which reached the defs.
            Assert.Equal((30, 100), (PitLimitAtStart, DeepSteelAtStart));
            Assert.Equal(9, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("Galvifen.BottomlessPit")));
        }
    }
}
