using UnityEngine;

namespace SCTCommon
{
    internal static class Vanilla
    {
        /// <summary>
        /// "Play without mods": the PlayerPrefs flag sct.vanilla shared by the SCT mods, non-zero is on.
        /// </summary>
        public static bool Active => PlayerPrefs.GetInt("sct.vanilla", 0) != 0;
    }
}
