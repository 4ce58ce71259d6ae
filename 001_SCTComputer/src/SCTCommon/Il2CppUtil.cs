using System.Reflection;
using BepInEx;
using BepInEx.Unity.IL2CPP;

namespace SCTCommon
{
    internal static class Il2CppUtil
    {
        /// <summary>
        /// The GUID of the plugin's [BepInPlugin].
        /// </summary>
        public static string Guid(BasePlugin plugin) => plugin.GetType().GetCustomAttribute<BepInPlugin>().GUID;
    }
}
