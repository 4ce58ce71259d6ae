// Stand-in for the game's own classes: plain game work, enough for the plugins to run under the host.
// Methods that the plugins patch are kept from inlining so that the patches take effect.
using System;
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public enum UpgradeType { Drill = 0, Battery = 1, Speed = 2 }

public static class Const
{
    public const int MapWidth = 64, MapHeight = 128;
}

public class PersistentSaveData
{
    public class UpgradeTier { public UpgradeType upgradeType; public int tier; }

    public int RunCount;
    /// <summary>Tiers bought, kept across runs.</summary>
    public List<UpgradeTier> UpgradeTiers = new List<UpgradeTier>();
}

/// <summary>The game file of the run going on: its map's seed.</summary>
public static class SaveSystem
{
    internal static int? SavedSeed;
    public static bool ExistGameFile() => SavedSeed != null;
}

public class Player : MonoBehaviour
{
    public Rigidbody2D rigidBody = new Rigidbody2D();
}

public class BlockManager
{
    public static BlockManager Instance;
    public int _seed;
}

public class Game : MonoBehaviour
{
    public static Game Instance;
    public Player player = new Player();
    public bool _runEnded = true, paused;
    public PersistentSaveData _persistentSaveData = new PersistentSaveData();

    public bool IsUIOpen() => TemporaryUpgradeManager.Instance != null && TemporaryUpgradeManager.Instance._isOpen;

    /// <summary>Goes on with the saved run if there is one, else a new run on the map BlockManager holds.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (SaveSystem.ExistGameFile())
            BlockManager.Instance._seed = SaveSystem.SavedSeed.Value;
        else
            _persistentSaveData.RunCount++;
        _runEnded = false;
        player.transform.position = new Vector3(Const.MapWidth / 2f + 0.5f, Const.MapHeight - 0.5f, 0);
        player.rigidBody.position = player.transform.position;
    }
}

public static class AudioManager
{
    public enum MixerTarget { SFX }
    public static void Play(string sound, MixerTarget target, float volume, float pitch) => Console.WriteLine($"Sound {sound} ({target})");
}

public class PlayerStatsHUD
{
    public static PlayerStatsHUD Instance;
    public void Refresh() => Console.WriteLine("HUD refreshed");
}

public class UpgradeManager
{
    public class Upgrade
    {
        public UpgradeType upgradeType;
        public float[] values;
        public int[] costs;
        public int[] availableTiers;
    }

    public static UpgradeManager Instance;

    /// <summary>The game's upgrade table, there from start-up.</summary>
    public static List<Upgrade> Upgrades = new List<Upgrade>
    {
        new Upgrade { upgradeType = UpgradeType.Drill, values = new float[] { 1, 2, 3 }, costs = new[] { 0, 200, 800 }, availableTiers = new[] { 0, 1, 2 } },
        new Upgrade { upgradeType = UpgradeType.Battery, values = new float[] { 100, 150 }, costs = new[] { 0, 300 }, availableTiers = new[] { 0, 1 } },
        new Upgrade { upgradeType = UpgradeType.Speed, values = new float[] { 5, 6, 7 }, costs = new[] { 0, 250, 900 }, availableTiers = new[] { 0, 1, 2 } },
    };

    public int GetTier(UpgradeType type)
    {
        foreach (var entry in Game.Instance._persistentSaveData.UpgradeTiers)
            if (entry.upgradeType == type)
                return entry.tier;
        return 0;
    }
}

public class ComputerManager
{
    public static ComputerManager Instance;

    /// <summary>The table's upgrades not yet at their last tier.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<UpgradeManager.Upgrade> GetAvailableUpgrades()
    {
        var available = new List<UpgradeManager.Upgrade>();
        foreach (var upgrade in UpgradeManager.Upgrades)
            if (UpgradeManager.Instance.GetTier(upgrade.upgradeType) < upgrade.values.Length - 1)
                available.Add(upgrade);
        return available;
    }
}

public class CMDUpgrade
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string FormatUpgradeName(UpgradeType upgradeType, int tier) => upgradeType.ToString().ToUpperInvariant() + " " + FormatTier(tier);

    public string FormatTier(int tier) => "MK" + tier;
}

public class TemporaryUpgradeManager
{
    public class ChoiceLine : MonoBehaviour { }

    private static readonly string[] Perks = { "Magnet", "Armor", "Luck", "Fuel", "Radar", "Jetpack", "Sonar", "Shield" };
    private readonly System.Random _random = new System.Random();
    private readonly List<ChoiceLine> _lines = new List<ChoiceLine>();

    public static TemporaryUpgradeManager Instance;
    public bool _isOpen;
    public ChoiceLine _selectedChoiceLine;

    /// <summary>Draws a new set of three different perk offers.</summary>
    public void BuildChoices()
    {
        _lines.Clear();
        while (_lines.Count < 3)
        {
            string perk = Perks[_random.Next(Perks.Length)];
            if (!_lines.Exists(line => line.gameObject.name == perk))
                _lines.Add(new ChoiceLine { gameObject = new GameObject(perk) });
        }
    }

    public void RefreshChoiceUI() => Console.WriteLine("Perk offers: " + string.Join(", ", _lines.ConvertAll(line => line.gameObject.name)));

    public ChoiceLine GetFallbackSelectedChoiceLine() => _lines.Count > 0 ? _lines[0] : null;

    public void QueueSelect(GameObject line)
    {
        _selectedChoiceLine = _lines.Find(l => l.gameObject == line);
        Console.WriteLine("Selected: " + line.name);
    }
}
