/*
 * Registers a BepInEx IL2CPP plugin whose Load adds one MonoBehaviour, and that behaviour's OnGUI
 * rebuilds a single SctLayout window on every GUI event. Each control is given its value from a
 * field and returns the new value, which is written back to that field. The fields therefore carry
 * the state from one frame to the next, and the label after the box prints all of them. The calls
 * come in nested pairs: Begin/End, BeginBox/EndBox, BeginHorizontal/EndHorizontal,
 * BeginColumn/EndColumn and BeginScroll/EndScroll.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;
using SCTCommon;

namespace SCTLayoutExample
{
    /// <summary>
    /// Example of SctLayout: one window whose controls show their values in a label.
    /// </summary>
    [BepInPlugin("sct.layout.example", "SCT Layout - Exemple", "1.0.0")]
    public class LayoutExample : BasePlugin
    {
        public override void Load()
        {
            AddComponent<ExampleWindow>();
        }
    }

    internal class ExampleWindow : MonoBehaviour
    {
        private readonly SctLayout _ui = new SctLayout();
        /// <summary>
        /// _button starts at -1, so the last label shows -1 until the zone is clicked for the first
        /// time.
        /// </summary>
        private int _clicks, _tab, _button = -1;
        private bool _check;
        private float _volume = 50;
        private string _name = "";
        private Vector2 _point;

        /// <summary>
        /// Il2CppInterop builds injected behaviours through this pointer constructor, so
        /// AddComponent needs it.
        /// </summary>
        public ExampleWindow(System.IntPtr ptr) : base(ptr) {}

        private void OnGUI()
        {
            _ui.Begin(new Rect(20, 20, 400, 600), 1);
            _ui.Header("Exemple", "Chaque contrôle montre sa valeur");
            _ui.Label("Deux lignes\nde texte");
            _ui.BeginBox();
            _ui.BeginHorizontal();
            _ui.BeginColumn(150);
            if (_ui.Button("Bouton"))
                _clicks++;
            _check = _ui.Toggle(_check, "Case");
            // The value is read from and written back to the static SctGui.Themed, so this one
            // toggle changes it for every reader of that field.
            SctGui.Themed = _ui.ToggleButton(SctGui.Themed, "Thème");
            _ui.EndColumn();
            _ui.BeginColumn();
            _tab = _ui.Toolbar(_tab, new[] { "Un", "Deux", "Trois" });
            _volume = _ui.Slider(_volume, 0, 100);
            // The second argument caps the length, so typing ten letters keeps only the first
            // eight.
            _name = _ui.TextField(_name, 8);
            _ui.EndColumn();
            _ui.EndHorizontal();
            _ui.EndBox();
            _ui.Label($"clics {_clicks} ; case {_check} ; thème {SctGui.Themed} ; onglet {_tab} ; curseur {_volume:0} ; texte {_name}");
            _ui.BeginScroll(60);
            for (int i = 0; i < 6; i++)
                _ui.Label("Ligne " + i);
            _ui.EndScroll();
            // A width of -1 takes the rest of the row, and the same rectangle is then drawn as a
            // box and tested for clicks.
            Rect area = _ui.Area(-1, 40);
            GUI.Box(area, "Zone");
            if (_ui.AreaClick(area, out Vector2 point, out int button))
            {
                _point = point;
                _button = button;
            }
            _ui.Label($"zone {_point} bouton {_button}");
            _ui.End();
        }
    }
}
