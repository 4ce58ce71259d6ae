/*
 * Describes one extra computer upgrade: its type, names, value per tier, costs and available
 * tiers. The plugin base registers it in the game's upgrade list on load, then binds config and
 * applies every Harmony patch in the assembly. The patches rely on the static Upgrade set in Load.
 * They reset per-run state when a fresh run starts, drop the upgrade from the computer's offers
 * while Vanilla is active, and format its name themselves.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using SCTCommon;

namespace SCTComputer
{
    internal class ComputerUpgrade
    {
        public UpgradeType Type;
        public string NameFr;
        public string NameEn;
        public float[] Values;
        public int[] Costs;
        public int[] AvailableTiers;

        public static string Pick(string fr, string en) => Lang.Pick(fr, en);
        public string DisplayName => Pick(NameFr, NameEn);

        /// <summary>
        /// Without an UpgradeManager this is 0; otherwise it is the value for the player's current
        /// tier.
        /// </summary>
        public float Value => UpgradeManager.Instance != null ? ValueAtTier(UpgradeManager.Instance.GetTier(Type)) : 0;

        /// <summary>
        /// Reads the tier from a save; if several entries match, the last one wins, and if none
        /// does, tier 0 is used.
        /// </summary>
        public float ValueFrom(PersistentSaveData save)
        {
            int tier = 0;
            var tiers = save.UpgradeTiers;
            if (tiers != null)
                for (int i = 0; i < tiers.Count; i++)
                    if (tiers[i].upgradeType == Type)
                        tier = tiers[i].tier;
            return ValueAtTier(tier);
        }

        /// <summary>
        /// The tier is clamped to the array. With Values {0, 1, 2}, tier 5 gives 2 and tier −1
        /// gives 0. While Vanilla is active, Values[0] is always returned.
        /// </summary>
        private float ValueAtTier(int tier)
        {
            if (Vanilla.Active)
                return Values[0];
            return Values[Math.Max(0, Math.Min(tier, Values.Length - 1))];
        }

        public static ComputerUpgrade Create(int id, string fr, string en, float[] values, int[] costs, int[] availableTiers)
        {
            return new ComputerUpgrade { Type = (UpgradeType)id, NameFr = fr, NameEn = en, Values = values, Costs = costs, AvailableTiers = availableTiers };
        }
    }

    public abstract class UpgradePlugin : BasePlugin
    {
        internal static ComputerUpgrade Upgrade;
        private static UpgradePlugin _instance;

        internal abstract ComputerUpgrade CreateUpgrade();
        public UpgradeType UpgradeType => Upgrade.Type;
        public string UpgradeName => Upgrade.DisplayName;

        protected virtual void BindConfig() {}
        protected virtual void OnNewRun(Game game) {}

        /// <summary>
        /// The upgrade is created first, because registration and the patches read it. If the
        /// game's list refuses the entry, Load stops before any config or patches are applied.
        /// </summary>
        public override void Load()
        {
            _instance = this;
            Upgrade = CreateUpgrade();

            if (Il2CppUpgradeList.IndexOf(Upgrade.Type) < 0)
            {
                if (!Il2CppUpgradeList.Append(Upgrade.Type, Upgrade.Values, Upgrade.Costs, Upgrade.AvailableTiers))
                {
                    Log.LogError($"Upgrade {Upgrade.NameFr} : écriture dans la liste du jeu refusée ({Il2CppUpgradeList.Layout}), upgrade désactivé");
                    return;
                }
                int index = Il2CppUpgradeList.IndexOf(Upgrade.Type);
                Log.LogInfo($"Upgrade {Upgrade.NameFr} ajouté au Computer (position {index}/{Il2CppUpgradeList.Count} ; {Il2CppUpgradeList.Layout} ; {Il2CppUpgradeList.InteropView(index)})");
            }

            BindConfig();
            // Patches every Harmony class in the subclass's assembly, including the shared patches
            // below.
            new Harmony(Il2CppUtil.Guid(this)).PatchAll(GetType().Assembly);
            Log.LogInfo($"Upgrade {Upgrade.NameFr} chargé");
        }

        /// <summary>
        /// Only the instance that loaded last is notified.
        /// </summary>
        internal static void RaiseNewRun(Game game) => _instance?.OnNewRun(game);
    }

    [HarmonyPatch(typeof(Game), "Start")]
    internal static class NewRunPatch
    {
        /// <summary>
        /// Records, before Start runs, whether a game file exists. The postfix only treats the run
        /// as new when none existed, the run has not ended and the run count is not 0.
        /// </summary>
        private static void Prefix(out bool __state) => __state = SaveSystem.ExistGameFile();

        private static void Postfix(Game __instance, bool __state) => Safe.Run($"Upgrade {UpgradePlugin.Upgrade?.NameFr} début de run", () =>
        {
            if (__state || __instance._runEnded || __instance._persistentSaveData.RunCount == 0)
                return;
            UpgradePlugin.RaiseNewRun(__instance);
            if (PlayerStatsHUD.Instance != null)
                PlayerStatsHUD.Instance.Refresh();
        });
    }

    [HarmonyPatch(typeof(ComputerManager), "GetAvailableUpgrades")]
    internal static class UpgradeVanillaPatch
    {
        private static void Postfix(Il2CppSystem.Collections.Generic.List<UpgradeManager.Upgrade> __result) => Safe.Run($"Upgrade {UpgradePlugin.Upgrade?.NameFr} sans mods", () =>
        {
            if (!Vanilla.Active || __result == null)
                return;
            // The loop runs backwards so that RemoveAt does not skip the entry after a removed
            // one.
            for (int i = __result.Count - 1; i >= 0; i--)
                if (__result[i].upgradeType == UpgradePlugin.Upgrade.Type)
                    __result.RemoveAt(i);
        });
    }

    [HarmonyPatch(typeof(CMDUpgrade), "FormatUpgradeName")]
    internal static class UpgradeNamePatch
    {
        private static bool Prefix(CMDUpgrade __instance, UpgradeType upgradeType, int tier, ref string __result)
        {
            // Returning true lets the original method format the names of every other upgrade.
            if (upgradeType != UpgradePlugin.Upgrade.Type)
                return true;
            string name = null;
            bool ok = Safe.Prefix($"Upgrade {UpgradePlugin.Upgrade.NameFr} nom", () =>
            {
                // The display name is upper-cased and followed by the tier as the game formats it,
                // for example "TELEPORTER" plus the tier text.
                name = UpgradePlugin.Upgrade.DisplayName.ToUpperInvariant() + " " + __instance.FormatTier(tier);
                return false;
            });
            // When Safe.Prefix returns false, the computed name becomes the result and the
            // original method is skipped; otherwise the original runs.
            if (!ok)
                __result = name;
            return ok;
        }
    }
}
