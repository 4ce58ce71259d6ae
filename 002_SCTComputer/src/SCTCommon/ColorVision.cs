/*
 * Defines four colour-vision modes: normal plus three named deficiency kinds.
 */
namespace SCTCommon;

internal enum ColorVision { Normal, Protanopia, Deuteranopia, Tritanopia }
