// Stand-in host: does BepInEx's and the game's part so the plugins run. It loads the plugin
// assemblies named on its command line, calls Load() on each [BepInPlugin] class, sets up the
// game, then runs one frame after each command read from standard input.
using System;
using System.Globalization;
using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;
using UnityEngine.InputSystem;

internal static class Host
{
    private static Vector2 _mouse;

    private static void Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        foreach (string path in args)
            foreach (Type type in Assembly.LoadFrom(System.IO.Path.GetFullPath(path)).GetTypes())
                if (type.GetCustomAttribute<BepInPlugin>() != null)
                    ((BasePlugin)Activator.CreateInstance(type)).Load();

        var game = Game.Instance = new Game();
        BlockManager.Instance = new BlockManager();
        UpgradeManager.Instance = new UpgradeManager();
        ComputerManager.Instance = new ComputerManager();
        TemporaryUpgradeManager.Instance = new TemporaryUpgradeManager();
        PlayerStatsHUD.Instance = new PlayerStatsHUD();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0)
                continue;
            Event[] events = { };
            switch (a[0])
            {
                case "start":
                    BlockManager.Instance._seed = a.Length > 1 ? int.Parse(a[1]) : new System.Random().Next();
                    game.Start();
                    break;
                case "save": SaveSystem.SavedSeed = BlockManager.Instance._seed; break;
                case "end": game._runEnded = true; SaveSystem.SavedSeed = null; break;
                case "tier":
                    var type = (UpgradeType)int.Parse(a[1]);
                    game._persistentSaveData.UpgradeTiers.RemoveAll(t => t.upgradeType == type);
                    game._persistentSaveData.UpgradeTiers.Add(new PersistentSaveData.UpgradeTier { upgradeType = type, tier = int.Parse(a[2]) });
                    break;
                case "move":
                    var to = new Vector3(float.Parse(a[1]), float.Parse(a[2]), game.player.transform.position.z);
                    game.player.rigidBody.linearVelocity = new Vector2(to.x - game.player.transform.position.x, to.y - game.player.transform.position.y);
                    game.player.transform.position = to;
                    game.player.rigidBody.position = to;
                    break;
                case "press": Keyboard.current.Pressed = Enum.Parse<Key>(a[1]); break;
                case "perks":
                    TemporaryUpgradeManager.Instance._isOpen = true;
                    TemporaryUpgradeManager.Instance.BuildChoices();
                    TemporaryUpgradeManager.Instance.RefreshChoiceUI();
                    break;
                case "close": TemporaryUpgradeManager.Instance._isOpen = false; break;
                case "computer":
                    foreach (var upgrade in ComputerManager.Instance.GetAvailableUpgrades())
                    {
                        int next = UpgradeManager.Instance.GetTier(upgrade.upgradeType) + 1;
                        Console.WriteLine($"Computer: {new CMDUpgrade().FormatUpgradeName(upgrade.upgradeType, next)} ({upgrade.costs[Math.Min(next, upgrade.costs.Length - 1)]})");
                    }
                    break;
                case "pref": PlayerPrefs.SetInt(a[1], int.Parse(a[2])); PlayerPrefs.Save(); break;
                case "status":
                    Console.WriteLine($"Player {game.player.transform.position} body {game.player.rigidBody.position} velocity {game.player.rigidBody.linearVelocity}; seed {BlockManager.Instance._seed}; runs {game._persistentSaveData.RunCount}; tiers {string.Join(" ", game._persistentSaveData.UpgradeTiers.ConvertAll(t => (int)t.upgradeType + ":" + t.tier))}");
                    break;
                case "frame": break;
                case "down": case "drag": case "up": case "wheel":
                    _mouse = new Vector2(float.Parse(a[1]), float.Parse(a[2]));
                    var mouse = new Event { mousePosition = _mouse };
                    mouse.type = a[0] == "down" ? EventType.MouseDown : a[0] == "drag" ? EventType.MouseDrag : a[0] == "up" ? EventType.MouseUp : EventType.ScrollWheel;
                    // Only down reads a button, so up and drag always carry button 0, while Unity
                    // reports the button actually concerned.
                    mouse.button = a[0] == "down" && a.Length > 3 ? int.Parse(a[3]) : 0;
                    mouse.delta = new Vector2(0, a[0] == "wheel" ? float.Parse(a[3]) : 0);
                    events = new[] { mouse };
                    break;
                case "type":
                    string text = line.Substring(line.IndexOf(' ') + 1);
                    events = Array.ConvertAll(text.ToCharArray(), c => new Event { type = EventType.KeyDown, character = c, mousePosition = _mouse });
                    break;
                case "key": events = new[] { new Event { type = EventType.KeyDown, keyCode = Enum.Parse<KeyCode>(a[1]), mousePosition = _mouse } }; break;
                default: Console.WriteLine($"Unknown command: {a[0]}"); break;
            }
            Frame(events);
        }
    }

    /// <summary>Update on every behaviour, then OnGUI for each event of the frame and a Repaint.</summary>
    private static void Frame(Event[] events)
    {
        foreach (var component in BasePlugin.Components)
            Call(component, "Update");
        // Unity also sends a Layout event to OnGUI before each of these, which this host never
        // does.
        foreach (var e in events)
        {
            Event.current = e;
            foreach (var component in BasePlugin.Components)
                Call(component, "OnGUI");
        }
        Event.current = new Event { type = EventType.Repaint, mousePosition = _mouse };
        foreach (var component in BasePlugin.Components)
            Call(component, "OnGUI");
        Keyboard.current.Pressed = Key.None;
    }

    private static void Call(object component, string name) =>
        component.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
}
