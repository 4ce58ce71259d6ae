using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppSystem.Collections.Generic;
using static SCTCommon.SctGui;

namespace SCTComputer;

/// <summary>
/// Upgrade du Computer : une classe qui hérite de ce plugin fournit l'upgrade ; il est
/// ajouté à la liste du jeu au chargement s'il n'y figure pas déjà, puis les patchs de
/// l'assembly sont appliqués.
/// </summary>
public abstract class UpgradePlugin : BasePlugin
{
    internal abstract ComputerUpgrade CreateUpgrade();

    internal static ComputerUpgrade Upgrade;

    /// <summary>Type de l'upgrade.</summary>
    public UpgradeType UpgradeType => Upgrade.Type;
    /// <summary>Nom dans la langue du jeu.</summary>
    public string UpgradeName => Upgrade.DisplayName;

    private static UpgradePlugin _instance;

    protected virtual void BindConfig() { }

    /// <summary>Remise à zéro du mod en début de nouvelle run (après Game.Start).</summary>
    protected virtual void OnNewRun(Game game) { }

    public override void Load()
    {
        _instance = this;
        // Upgrade and _instance are static, so only one upgrade per loaded assembly is tracked.
        Upgrade = CreateUpgrade();

        // Appending only when the type is absent keeps a reload from adding a duplicate entry to
        // the game's list.
        if (SCTCommon.Il2CppUpgradeList.IndexOf(Upgrade.Type) < 0)
        {
            if (!SCTCommon.Il2CppUpgradeList.Append(Upgrade.Type, Upgrade.Values, Upgrade.Costs, Upgrade.AvailableTiers))
            {
                Log.LogError($"Upgrade {Upgrade.NameFr} : écriture dans la liste du jeu refusée " +
                    $"({SCTCommon.Il2CppUpgradeList.Layout}), upgrade désactivé");
                // Returning here skips config binding and patching, so a refused write leaves the
                // upgrade fully inactive.
                return;
            }
            int pos = SCTCommon.Il2CppUpgradeList.IndexOf(Upgrade.Type);
            Log.LogInfo($"Upgrade {Upgrade.NameFr} ajouté au Computer (position {pos}/{SCTCommon.Il2CppUpgradeList.Count} ; " +
                $"{SCTCommon.Il2CppUpgradeList.Layout} ; {SCTCommon.Il2CppUpgradeList.InteropView(pos)})");
        }

        BindConfig();
        // Patching comes after the list write so the patches never see the upgrade type before the
        // game knows it.
        new Harmony(SCTCommon.Il2CppUtil.Guid(this)).PatchAll(GetType().Assembly);
        Log.LogInfo($"Upgrade {Upgrade.NameFr} chargé");
    }

    internal static void RaiseNewRun(Game game) => _instance?.OnNewRun(game);
}

/// <summary>
/// Début de run : sans partie en cours sauvegardée, le mod est remis à zéro puis le HUD
/// des statistiques est rafraîchi.
/// </summary>
[HarmonyPatch(typeof(Game), nameof(Game.Start))]
internal static class NewRunPatch
{
    /// <summary>
    /// The save file is checked before Start runs, because Start itself may create or change it.
    /// </summary>
    private static void Prefix(out bool __state) => __state = SaveSystem.ExistGameFile();

    private static void Postfix(Game __instance, bool __state) => SCTCommon.Safe.Run(
        $"Upgrade {UpgradePlugin.Upgrade?.NameFr} début de run", () =>
    {
        // Partie sauvegardée, run finie ou aucune run comptée : pas de nouvelle run
        if (__state || __instance._runEnded ||
            __instance._persistentSaveData.RunCount == 0) return;
        // Only a fresh run reaches here: no saved game existed beforehand, the run has not ended
        // and at least one run is counted.
        UpgradePlugin.RaiseNewRun(__instance);
        if (PlayerStatsHUD.Instance != null) PlayerStatsHUD.Instance.Refresh();
    });
}

/// <summary>
/// Sans mods, l'upgrade est retiré des choix proposés par le Computer.
/// </summary>
[HarmonyPatch(typeof(ComputerManager), nameof(ComputerManager.GetAvailableUpgrades))]
internal static class UpgradeVanillaPatch
{
    private static void Postfix(Il2CppSystem.Collections.Generic.List<UpgradeManager.Upgrade> __result) =>
        SCTCommon.Safe.Run($"Upgrade {UpgradePlugin.Upgrade?.NameFr} sans mods", () =>
    {
        if (!SCTCommon.Vanilla.Active || __result == null) return;
        // Iterating backwards keeps indices valid while removing entries.
        for (int i = __result.Count - 1; i >= 0; i--)
            if (__result[i].upgradeType == UpgradePlugin.Upgrade.Type) __result.RemoveAt(i);
    });
}

[HarmonyPatch(typeof(CMDUpgrade), nameof(CMDUpgrade.FormatUpgradeName))]
internal static class UpgradeNamePatch
{
    private static bool Prefix(CMDUpgrade __instance, UpgradeType upgradeType, int tier, ref string __result)
    {
        // Other upgrade types fall through to the game's own formatting.
        if (upgradeType != UpgradePlugin.Upgrade.Type) return true;
        string name = null;
        bool ok = SCTCommon.Safe.Prefix(
            $"Upgrade {UpgradePlugin.Upgrade.NameFr} nom",
            () => { name = UpgradePlugin.Upgrade.DisplayName.ToUpperInvariant() + " " + __instance.FormatTier(tier); return false; });
        // The name is used only when the prefix succeeded and skips the original; on failure the
        // original method runs instead.
        if (!ok) __result = name;
        return ok;
    }
}
