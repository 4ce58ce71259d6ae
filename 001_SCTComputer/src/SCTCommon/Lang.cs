using UnityEngine;

namespace SCTCommon
{
    internal static class Lang
    {
        /// <summary>
        /// The French text when the game's language is French, else the English one.
        /// </summary>
        public static string Pick(string fr, string en) => Application.systemLanguage == SystemLanguage.French ? fr : en;
    }
}
