/*
 * Adds a Computer upgrade whose value is the number of perk-offer rerolls allowed per run.
 * RerollUpgrade holds the shared state: the configured key and the Used counter, which a new run
 * resets to zero. RerollBehaviour is attached during config binding. Each frame it watches the key
 * while the temporary-upgrade menu is open and rerolls remain, rebuilds the offers when it is
 * pressed, and draws an on-screen hint with the remaining count.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;
using static SCTCommon.SctGui;

namespace SCTComputer.Reroll;

/// <summary>
/// Un niveau = une relance d'offres de perk par run, touche configurable (rebindable).
/// </summary>
[BepInPlugin("sct.upgrade.reroll", "SCT Upgrade - Relance", "2.0.1")]
public class RerollUpgrade : UpgradePlugin
{
    internal static ConfigEntry<Key> RerollKey;
    internal static int Used;

    /// <summary>
    /// For example, at tier 2 the value is 2, so after one reroll one remains; the floor at 0 keeps
    /// the count from going negative.
    /// </summary>
    internal static int Remaining => Mathf.Max(0, Mathf.RoundToInt(Upgrade.Value) - Used);

    internal override ComputerUpgrade CreateUpgrade() => ComputerUpgrade.Create(
        205, "Relance", "Reroll",
        [0, 1, 2, 3], [0, 300, 1000, 3000], [0, 1, 2, 2]);

    protected override void BindConfig()
    {
        RerollKey = Config.Bind("Relance", "Key", Key.R,
            "Touche pour relancer les choix de perk.");
        AddComponent<RerollBehaviour>();
    }

    protected override void OnNewRun(Game game) => Used = 0;
}

internal class RerollBehaviour : MonoBehaviour
{
    public RerollBehaviour(IntPtr ptr) : base(ptr) { }

    private static bool CanReroll =>
        TemporaryUpgradeManager.Instance != null &&
        TemporaryUpgradeManager.Instance._isOpen &&
        RerollUpgrade.Remaining > 0;

    private void Update()
    {
        var kb = Keyboard.current;
        if (kb == null || !CanReroll || !kb[RerollUpgrade.RerollKey.Value].wasPressedThisFrame)
            return;
        RerollUpgrade.Used++;
        // Régénération des offres
        var tm = TemporaryUpgradeManager.Instance;
        tm._selectedChoiceLine = null;
        tm.BuildChoices();
        tm.RefreshChoiceUI();
        // Selects a default choice line again, since the previous selection was cleared before the
        // rebuild.
        var fallback = tm.GetFallbackSelectedChoiceLine();
        if (fallback != null) tm.QueueSelect(fallback.gameObject);
        AudioManager.Play("CLICK", AudioManager.MixerTarget.SFX, 0.2f, 1f);
    }

    private GUIStyle _style;

    private void OnGUI()
    {
        if (!CanReroll) return;
        _style ??= BoxStyle(16, TextAnchor.MiddleCenter);
        string label = ComputerUpgrade.Pick(
            $"[{RerollUpgrade.RerollKey.Value}] Relancer les choix ({RerollUpgrade.Remaining} restante(s))",
            $"[{RerollUpgrade.RerollKey.Value}] Reroll choices ({RerollUpgrade.Remaining} left)");
        // Draws a 360×36 box centred horizontally, 70 pixels above the bottom edge of the screen.
        GUI.Box(new Rect((Screen.width - 360) / 2f, Screen.height - 70, 360, 36), label, _style);
    }
}
