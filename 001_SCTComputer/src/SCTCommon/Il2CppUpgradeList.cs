using Il2CppSystem.Collections.Generic;

namespace SCTCommon
{
    /// <summary>
    /// The game's table of upgrades, UpgradeManager.Upgrades.
    /// </summary>
    internal static class Il2CppUpgradeList
    {
        private static List<UpgradeManager.Upgrade> Table => UpgradeManager.Upgrades;

        public static string Layout => "UpgradeManager.Upgrades, entrées UpgradeManager.Upgrade";

        public static int Count => Table != null ? Table.Count : 0;

        public static int IndexOf(UpgradeType type)
        {
            for (int i = 0; i < Count; i++)
                if (Table[i].upgradeType == type)
                    return i;
            return -1;
        }

        /// <summary>
        /// False when there is no table to write to.
        /// </summary>
        public static bool Append(UpgradeType type, float[] values, int[] costs, int[] availableTiers)
        {
            if (Table == null)
                return false;
            Table.Add(new UpgradeManager.Upgrade { upgradeType = type, values = values, costs = costs, availableTiers = availableTiers });
            return true;
        }

        /// <summary>
        /// The entry as read back from the table.
        /// </summary>
        public static string InteropView(int index)
        {
            UpgradeManager.Upgrade entry = Table[index];
            return $"type {(int)entry.upgradeType}, valeurs [{string.Join(", ", entry.values)}], coûts [{string.Join(", ", entry.costs)}], niveaux [{string.Join(", ", entry.availableTiers)}]";
        }
    }
}
