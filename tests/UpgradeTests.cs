/*
 * Plays each upgrade's features end to end through the host process. `Run` takes the plugins to
 * load, a semicolon-separated command script, an optional locale and an optional install folder.
 * Assertions read the host's text output, plus the `BepInEx/config` files the plugins write.
 * `Count` counts literal occurrences of a text. `Sequence` collects captured digits so a test can
 * check the order in which a value changed during a script.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.HostProcess;

namespace Tests
{
    /// <summary>
    /// The upgrades' jobs, played through the host with both plugins loaded.
    /// </summary>
    public class UpgradeTests
    {
        /// <summary>
        /// Both plugins are loaded in most tests, so each feature is checked with the other mod
        /// present.
        /// </summary>
        private static readonly string[] Both = { Teleporter, Reroll };

        /// <summary>
        /// `Regex.Escape` makes the parentheses and dots in the searched text match literally.
        /// </summary>
        private static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        /// <summary>The pattern's first group in each match, in order, separated by spaces.</summary>
        private static string Sequence(string output, string pattern) =>
            string.Join(" ", Regex.Matches(output, pattern).Select(m => m.Groups[1].Value));

        [Theory] // T1, R1: a second Load does not append the upgrade again.
        [InlineData(Teleporter, "Téléporteur", "sct.upgrade.teleporter", "T", "TELEPORTER MK1")]
        [InlineData(Reroll, "Relance", "sct.upgrade.reroll", "R", "REROLL MK1")]
        public void PluginLoadsOnce(string plugin, string name, string guid, string key, string offered)
        {
            string folder = NewFolder();
            // The same plugin is listed twice, so its load runs twice in one host.
            string output = Run(new[] { plugin, plugin }, "computer", folder: folder);
            Assert.Equal(1, Count(output, $"Upgrade {name} ajouté au Computer (position 3/4 ;"));
            Assert.Equal(2, Count(output, $"Upgrade {name} chargé"));
            Assert.Equal(1, Count(output, $"Computer: {offered} ("));
            // The plugin writes its default key binding to its own `.cfg` file under the install
            // folder.
            Assert.Contains($"Key = {key}", File.ReadAllText(Path.Combine(folder, "BepInEx", "config", guid + ".cfg")));
        }

        [Fact] // T2
        public void TeleportBringsThePlayerBackWithinTheTierBought()
        {
            string output = Run(Both, "tier 209 1;start 3;move 10 20;press T;status;move 10 20;press T;status");
            // The first press teleports to the surface point with velocity zeroed. The second
            // press finds tier 1 used up, so the player stays at (10, 20) and only one transfer
            // sound plays.
            Assert.Contains("Player (32.50, 127.50, 0.00) body (32.50, 127.50) velocity (0.00, 0.00)", output);
            Assert.Contains("Player (10.00, 20.00, 0.00)", output);
            Assert.Equal(1, Count(output, "Sound TRANSFER"));
        }

        [Theory] // T2, T3: no teleport and no hint at the surface, with tier 0, with the perk choice open or with no run
        [InlineData("tier 209 2;start 3;move 10 125")]
        [InlineData("tier 209 0;start 3;move 10 20")]
        [InlineData("tier 209 2;start 3;perks;move 10 20")]
        [InlineData("tier 209 2;move 10 20")]
        public void NoTeleportWhereItIsNotAllowed(string commands)
        {
            // The cases are: standing at y = 125, owning tier 0, having the perk choice open, and
            // never starting a run.
            string output = Run(Both, commands + ";press T;status");
            Assert.DoesNotContain("TRANSFER", output);
            Assert.DoesNotContain("surface", output);
        }

        [Theory] // T3
        [InlineData("en_US.UTF-8", "Box 1030,680,240,28 \"[T] Back to surface (2)\"")]
        [InlineData("fr_FR.UTF-8", "Box 1030,680,240,28 \"[T] Retour à la surface (2)\"")]
        public void TeleporterHintInTheGamesLanguage(string lang, string hint)
        {
            // The third argument sets the host's locale, which picks the hint's language. The box
            // geometry stays the same in both languages.
            Assert.Contains(hint, Run(Both, "tier 209 2;start 3;move 10 20", lang));
        }

        [Fact] // T4: a saved run goes on with the count, a new run sets it back to 0.
        public void ReturnsAreCountedPerRun()
        {
            string output = Run(Both, "tier 209 2;start 1;move 5 5;press T;move 5 5;save;start;move 5 5;end;start 2;move 5 5");
            // The digits are the returns left, as shown in successive hints. The resumed save
            // keeps 1, and only `start 2` after `end` brings back 2.
            Assert.Equal("2 1 1 1 2", Sequence(output, @"surface \((\d)\)"));
        }

        [Fact] // R2
        public void RerollDrawsNewOffersWithinTheTierBought()
        {
            // The first `press R` comes before the perk choice is open and does nothing. At tier
            // 1, only one of the two presses inside the choice draws new offers.
            string output = Run(Both, "tier 205 1;start 1;press R;perks;press R;press R");
            Assert.Equal(2, Count(output, "Perk offers:"));
            Assert.Equal(1, Count(output, "Selected: "));
            Assert.Equal(1, Count(output, "Sound CLICK"));
        }

        [Fact] // R3, R4: a saved run keeps the rerolls used, a new run gives them back.
        public void RerollHintCountsPerRun()
        {
            string output = Run(Both, "tier 205 2;start 1;perks;press R;close;save;start;perks;close;end;start 2;perks;close");
            Assert.Equal("2 1 1 2", Sequence(output, @"Box 460,650,360,36 ""\[R\] Reroll choices \((\d) left\)"""));
        }

        [Fact] // C1
        public void ComputerShowsModUpgradesByTheirNames()
        {
            // Names come from the game's language and are upper-cased. Reroll already owns tier 1,
            // so the computer offers its MK2 at 1000.
            string output = Run(Both, "tier 205 1;start 1;computer", "fr_FR.UTF-8");
            Assert.Contains("Computer: DRILL MK1 (200)", output);
            Assert.Contains("Computer: TÉLÉPORTEUR MK1 (400)", output);
            Assert.Contains("Computer: RELANCE MK2 (1000)", output);
        }

        [Fact] // C2
        public void VanillaHidesTheModUpgradesAndTheirEffects()
        {
            // The mod upgrades appear only after `sct.vanilla` is turned off again. Drill appears
            // in both listings. No sound and only one set of offers show that neither key worked
            // while vanilla mode was on.
            string output = Run(Both, "pref sct.vanilla 1;tier 209 1;tier 205 1;start 1;computer;move 5 5;press T;perks;press R;close;pref sct.vanilla 0;computer");
            Assert.Equal(1, Count(output, "Computer: TELEPORTER MK2"));
            Assert.Equal(1, Count(output, "Computer: REROLL MK2"));
            Assert.Equal(2, Count(output, "Computer: DRILL MK1"));
            Assert.Equal(1, Count(output, "Perk offers:"));
            Assert.DoesNotContain("Sound", output);
        }

        [Fact] // C3
        public void KeyReboundInTheConfigFileIsUsedAndShown()
        {
            string folder = NewFolder();
            // A first run with only a frame makes the plugin create its config file, which is then
            // edited.
            Run(Both, "frame", folder: folder);
            string config = Path.Combine(folder, "BepInEx", "config", "sct.upgrade.teleporter.cfg");
            File.WriteAllText(config, File.ReadAllText(config).Replace("Key = T", "Key = G"));
            // After the rebind, T is ignored and G teleports.
            string output = Run(Both, "tier 209 2;start 1;move 5 5;press T;press G;status", folder: folder);
            Assert.Contains("\"[G] Back to surface (2)\"", output);
            Assert.Equal(1, Count(output, "Sound TRANSFER"));
        }
    }
}
