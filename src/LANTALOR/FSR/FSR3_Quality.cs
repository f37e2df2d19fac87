/*
 * Lists the upscaler quality settings, from off through native anti-aliasing to ultra performance.
 */
using UnityEngine;
using UnityEngine.Rendering;
using FidelityFX;

namespace LANTALOR.FSR
{
    public enum FSR3_Quality
    {
        Off,
        NativeAA,
        UltraQuality,
        Quality,
        Balanced,
        Performance,
        UltraPerformance
    };
}
