/*
 * Runs the Teleporter plugin's code inside the test process and checks four things: how a
 * `ComputerUpgrade` reads its tier from a save, when the new-run patch resets the used count, how
 * that count follows the map seed, and how failures are logged. The private patch methods are
 * reached through reflection. The tests write shared statics such as `Console.Out`,
 * `UpgradePlugin` fields, `BlockManager.Instance` and the used count, so they share one xUnit
 * collection, which keeps them from running in parallel with each other.
 */
using System;
using System.IO;
using System.Reflection;
using SCTCommon;
using SCTComputer;
using SCTComputer.Teleporter;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules under the upgrade jobs, run in this process on the Teleporter assembly's code.
    /// </summary>
    [Collection("In process")]
    public class RuleTests
    {
        /// <summary>
        /// Upgrade type 209 has three tiers, with values 0, 1 and 2 and prices 0, 400 and 1500.
        /// </summary>
        private static readonly ComputerUpgrade Upgrade = ComputerUpgrade.Create(209, "Téléporteur", "Teleporter", new float[] { 0, 1, 2 }, new[] { 0, 400, 1500 }, new[] { 0, 1, 2 });

        private static MethodInfo PatchMethod(string patch, string name) =>
            typeof(UpgradePlugin).Assembly.GetType("SCTComputer." + patch).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Runs the action while standard output goes to a buffer, then returns the buffered text.
        /// The method is itself named `Console`, so the real class must be written as
        /// `System.Console` inside it.
        /// </summary>
        internal static string Console(Action action)
        {
            var output = new StringWriter();
            TextWriter console = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // Restored in `finally`, so an action that throws or fails an assertion still
                // leaves later tests writing to the real console.
                System.Console.SetOut(console);
            }
            return output.ToString();
        }

        private static PersistentSaveData Save(params (int type, int tier)[] tiers)
        {
            var save = new PersistentSaveData();
            foreach (var (type, tier) in tiers)
                save.UpgradeTiers.Add(new PersistentSaveData.UpgradeTier { upgradeType = (UpgradeType)type, tier = tier });
            return save;
        }

        [Fact]
        public void ValueFromASaveClampsTheTierIntoTheTable()
        {
            // Entries for another upgrade type are ignored. The out-of-range tiers 5 and -1 land
            // on the last and first table values.
            Assert.Equal(0, Upgrade.ValueFrom(Save((0, 2))));
            Assert.Equal(2, Upgrade.ValueFrom(Save((209, 5))));
            Assert.Equal(0, Upgrade.ValueFrom(Save((209, -1))));
            // Two entries exist for type 209 here, and the later one (tier 1) decides the value.
            Assert.Equal(1, Upgrade.ValueFrom(Save((209, 2), (0, 2), (209, 1))));
        }

        /// <summary>
        /// The used count starts at 1. Only an unsaved, unended game with one run resets it to 0; a
        /// loaded save, an ended run or a run count of 0 keeps it at 1.
        /// </summary>
        [Theory]
        [InlineData(false, false, 1, 0)]
        [InlineData(true, false, 1, 1)]
        [InlineData(false, true, 1, 1)]
        [InlineData(false, false, 0, 1)]
        public void NewRunPatchResetsOnlyAFreshRun(bool saved, bool ended, int runs, int usedAfter)
        {
            // Puts a new `TeleporterUpgrade` into the private static field before each case.
            typeof(UpgradePlugin).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new TeleporterUpgrade());
            TeleporterUpgrade.SetUsed(1);
            var game = new Game { _runEnded = ended, _persistentSaveData = new PersistentSaveData { RunCount = runs } };
            PatchMethod("NewRunPatch", "Postfix").Invoke(null, new object[] { game, saved });
            Assert.Equal(usedAfter, TeleporterUpgrade.Used);
        }

        [Fact]
        public void ReturnsUsedCountOnlyOnTheirMap()
        {
            // `Used` is tied to the map seed. After the seed changes from 1 to 2, the same count
            // reads as 0.
            BlockManager.Instance = new BlockManager { _seed = 1 };
            TeleporterUpgrade.SetUsed(1);
            Assert.Equal(1, TeleporterUpgrade.Used);
            BlockManager.Instance._seed = 2;
            Assert.Equal(0, TeleporterUpgrade.Used);
        }

        [Fact]
        public void NamePatchLeavesOtherTypesAndFailuresToTheGame()
        {
            UpgradePlugin.Upgrade = Upgrade;
            MethodInfo prefix = PatchMethod("UpgradeNamePatch", "Prefix");
            // Returning true lets the game's own method run. That is the expected result for a
            // vanilla type such as `Drill`.
            Assert.True((bool)prefix.Invoke(null, new object[] { new CMDUpgrade(), UpgradeType.Drill, 1, null }));
            // With no CMDUpgrade, FormatTier throws: the game's own method runs.
            var args = new object[] { null, (UpgradeType)209, 1, "game" };
            string log = Console(() => Assert.True((bool)prefix.Invoke(null, args)));
            // `Invoke` copies by-ref arguments back into the array, so an unchanged `args[3]`
            // shows the prefix left the game's text alone.
            Assert.Equal("game", args[3]);
            Assert.Contains("[Error  :SCTCommon] Upgrade Téléporteur nom : System.NullReferenceException", log);
        }

        [Fact]
        public void SafeRunKeepsAnExceptionFromTheGame()
        {
            // `Safe.Run` catches the exception and logs it under the given context instead of
            // letting it escape.
            string log = Console(() => Safe.Run("Contexte", () => throw new InvalidOperationException("boom")));
            Assert.Contains("[Error  :SCTCommon] Contexte : System.InvalidOperationException: boom", log);
        }
    }
}
