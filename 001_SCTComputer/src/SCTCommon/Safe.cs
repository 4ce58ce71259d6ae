using System;
using BepInEx.Logging;

namespace SCTCommon
{
    /// <summary>
    /// Runs mod code so that an exception is logged as an error with its context and never reaches
    /// the game.
    /// </summary>
    internal static class Safe
    {
        private static readonly ManualLogSource Log = Logger.CreateLogSource("SCTCommon");

        public static void Run(string context, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.LogError(context + " : " + e);
            }
        }

        /// <summary>
        /// The result of a Harmony prefix: the delegate's, or true after an exception so that the
        /// original method runs.
        /// </summary>
        public static bool Prefix(string context, Func<bool> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                Log.LogError(context + " : " + e);
                return true;
            }
        }
    }
}
