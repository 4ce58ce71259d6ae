/*
 * Adds a teleporter computer upgrade whose tier gives a number of uses (0, 1 or 2). When the
 * configured key is pressed during an unpaused run with no UI open, the behaviour moves the player
 * to the top row at the map's horizontal centre. This also requires the player to be more than the
 * margin below the surface and to have uses left. The use count is stored in PlayerPrefs together
 * with the map's seed and is reset when a new run starts. A hint showing the key and the remaining
 * uses is drawn whenever teleporting is possible.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using SCTCommon;

namespace SCTComputer.Teleporter
{
    [BepInPlugin("sct.upgrade.teleporter", "SCT Upgrade - Téléporteur", "2.1.2")]
    public class TeleporterUpgrade : UpgradePlugin
    {
        internal static ConfigEntry<Key> TeleportKey;

        private const string UsedKey = "sct.upgrade.teleporter.used";
        private const string SeedKey = "sct.upgrade.teleporter.seed";

        internal override ComputerUpgrade CreateUpgrade()
        {
            return ComputerUpgrade.Create(209, "Téléporteur", "Teleporter",
                new float[] { 0, 1, 2 }, new int[] { 0, 400, 1500 }, new int[] { 0, 1, 2 });
        }

        protected override void BindConfig()
        {
            // Bound before the behaviour is added, because Update reads this entry on every frame.
            TeleportKey = Config.Bind("Teleporteur", "Key", Key.T,
                "Touche pour revenir à la surface, devant le conteneur principal.");
            AddComponent<TeleporterBehaviour>();
        }

        protected override void OnNewRun(Game game)
        {
            SetUsed(0);
        }

        internal static int Used
        {
            get
            {
                // L'usage vaut pour une map, la clé porte sa graine.
                if (PlayerPrefs.GetInt(SeedKey, 0) != MapSeed)
                    return 0;
                return PlayerPrefs.GetInt(UsedKey, 0);
            }
        }

        /// <summary>
        /// The seed is written with the count, so a count saved on another map reads back as 0.
        /// PlayerPrefs is saved at once.
        /// </summary>
        internal static void SetUsed(int used)
        {
            PlayerPrefs.SetInt(SeedKey, MapSeed);
            PlayerPrefs.SetInt(UsedKey, used);
            PlayerPrefs.Save();
        }

        // Le compteur suit le niveau sans jamais remonter après un retour à la surface.
        internal static int Remaining => Mathf.Max(0, Mathf.RoundToInt(Upgrade.Value) - Used);

        /// <summary>
        /// 0 when there is no BlockManager yet.
        /// </summary>
        private static int MapSeed => BlockManager.Instance != null ? BlockManager.Instance._seed : 0;
    }

    internal class TeleporterBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The player must be more than 4 units below the map's height, so pressing the key at the
        /// surface does nothing.
        /// </summary>
        private const float SurfaceMargin = 4f;
        private GUIStyle _style;

        public TeleporterBehaviour(System.IntPtr ptr) : base(ptr) {}

        /// <summary>
        /// With a map 100 wide and 200 high, this gives (50.5, 199.5): the centre of the top row of
        /// cells.
        /// </summary>
        private static Vector3 Destination =>
            new Vector3(Const.MapWidth / 2f + 0.5f, Const.MapHeight - 0.5f, 0);

        /// <summary>
        /// Shared by Update and OnGUI, so the hint only shows while the key would work.
        /// </summary>
        private static bool CanTeleport(out Game game)
        {
            game = Game.Instance;
            return game != null && game.player != null && !game._runEnded
                && !game.paused && !game.IsUIOpen()
                && game.player.transform.position.y < Const.MapHeight - SurfaceMargin
                && TeleporterUpgrade.Remaining > 0;
        }

        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null || !keyboard[TeleporterUpgrade.TeleportKey.Value].wasPressedThisFrame)
                return;
            if (!CanTeleport(out Game game))
                return;
            Safe.Run("Téléporteur", () =>
            {
                Player player = game.player;
                Vector3 destination = Destination;
                // The player keeps its own z so the depth does not change.
                destination.z = player.transform.position.z;
                Rigidbody2D body = player.rigidBody;
                if (body != null)
                {
                    // The velocity is zeroed and the body moved as well as the transform, so the
                    // body's position matches the new spot and it does not keep its previous
                    // speed.
                    body.linearVelocity = Vector2.zero;
                    body.position = destination;
                }
                player.transform.position = destination;
                // The use is counted only after the move; this block runs through Safe.Run.
                TeleporterUpgrade.SetUsed(TeleporterUpgrade.Used + 1);
                AudioManager.Play("TRANSFER", AudioManager.MixerTarget.SFX, 0.4f, 0.6f);
            });
        }

        private void OnGUI()
        {
            if (!CanTeleport(out _))
                return;
            if (_style == null)
                _style = SctGui.BoxStyle(13, TextAnchor.MiddleCenter);
            string label = ComputerUpgrade.Pick(
                $"[{TeleporterUpgrade.TeleportKey.Value}] Retour à la surface ({TeleporterUpgrade.Remaining})",
                $"[{TeleporterUpgrade.TeleportKey.Value}] Back to surface ({TeleporterUpgrade.Remaining})");
            // A 240 × 28 box placed 10 pixels from the right edge and 12 from the bottom.
            GUI.Box(new Rect(Screen.width - 250, Screen.height - 40, 240, 28), label, _style);
        }
    }
}
