/*
 * Describes one Computer upgrade as arrays indexed by level: values, costs and available tiers.
 * The current value comes from UpgradeManager's tier, or from the tiers stored in a save, and both
 * paths go through ValueAtTier. Create builds an instance from a numeric id cast to UpgradeType.
 */
using System;
using Il2CppInterop.Runtime;
using Il2CppSystem.Collections.Generic;

namespace SCTComputer;

/// <summary>
/// Upgrade du Computer : un niveau par index des tableaux de valeurs, coûts et paliers.
/// </summary>
internal class ComputerUpgrade
{
    public UpgradeType Type;
    public string NameFr, NameEn;
    public float[] Values;
    public int[] Costs;
    public int[] AvailableTiers;

    public static string Pick(string fr, string en) => SCTCommon.Lang.Pick(fr, en);

    public string DisplayName => Pick(NameFr, NameEn);

    public float Value => UpgradeManager.Instance != null
        ? ValueAtTier(UpgradeManager.Instance.GetTier(Type)) : 0;

    /// <summary>Valeur pour le niveau lu dans une sauvegarde.</summary>
    public float ValueFrom(PersistentSaveData save)
    {
        int tier = 0;
        var list = save.UpgradeTiers;
        if (list != null)
            for (int i = 0; i < list.Count; i++)
                if (list[i].upgradeType == Type) tier = list[i].tier;
        return ValueAtTier(tier);
    }

    /// <summary>
    /// Clamps the tier into the array: with four values, tier 7 reads index 3 and -1 reads index 0.
    /// In Vanilla mode it always reads index 0.
    /// </summary>
    private float ValueAtTier(int tier) => SCTCommon.Vanilla.Active
        ? Values[0] : Values[Math.Max(0, Math.Min(tier, Values.Length - 1))];

    public static ComputerUpgrade Create(int id, string fr, string en,
        float[] values, int[] costs, int[] availableTiers)
        => new() { Type = (UpgradeType)id, NameFr = fr, NameEn = en,
                   Values = values, Costs = costs, AvailableTiers = availableTiers };
}
