/*
 * Names four colour-vision modes, numbered 0 to 3, with Normal as 0.
 */
using HarmonyLib;
using UnityEngine;

namespace SCTCommon
{
    internal enum ColorVision
    {
        Normal = 0,
        Protanopia = 1,
        Deuteranopia = 2,
        Tritanopia = 3,
    }
}
