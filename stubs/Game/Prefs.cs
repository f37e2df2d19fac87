// Stand-in for the game's preferences and stats: GamePrefs over a dictionary keyed by EnumGamePrefs, GameStats, launch arguments, LOD bias, quality presets.
using System;
using System.Collections.Generic;

public enum EnumGamePrefs
{
    OptionsGfxAAMode,
    OptionsGfxLOD,
    OptionsGfxMotionBlur,
    OptionsGfxQualityPreset,
    OptionsGfxReflectedShadows,
    OptionsGfxReflectionQuality,
    OptionsGfxSsReflections,
    OptionsGfxUpscalingMode,
    OptionsGfxVsync,
    OptionsPlayerMotionBlur,
}

public static class GamePrefs
{
    public static readonly Dictionary<EnumGamePrefs, object> values = new Dictionary<EnumGamePrefs, object>();

    public static int GetInt(EnumGamePrefs _eProperty)
    {
        return values.TryGetValue(_eProperty, out object value) ? Convert.ToInt32(value) : 0;
    }

    public static bool GetBool(EnumGamePrefs _eProperty)
    {
        return values.TryGetValue(_eProperty, out object value) && Convert.ToBoolean(value);
    }

    public static void Set(EnumGamePrefs _eProperty, int _value) { values[_eProperty] = _value; }
    public static void Set(EnumGamePrefs _eProperty, bool _value) { values[_eProperty] = _value; }
}

public static class GameStats
{
    public static readonly Dictionary<string, object> values = new Dictionary<string, object>();
}

public static class GameUtils
{
    public static string GetLaunchArgument(string _argumentName)
    {
        foreach (string arg in Environment.GetCommandLineArgs())
        {
            string a = arg.TrimStart('-');
            if (a.Equals(_argumentName, StringComparison.OrdinalIgnoreCase)) return "";
            if (a.StartsWith(_argumentName + "=", StringComparison.OrdinalIgnoreCase)) return a.Substring(_argumentName.Length + 1);
        }
        return null;
    }

    public static void DebugOutputGamePrefs(Action<string> _output)
    {
        foreach (var pref in GamePrefs.values) _output(pref.Key + " = " + pref.Value);
    }

    public static void DebugOutputGameStats(Action<string> _output)
    {
        foreach (var stat in GameStats.values) _output(stat.Key + " = " + stat.Value);
    }
}

public static class GameOptionsManager
{
    public static float lodBias = 1f;
    public static float GetLODBias() { return lodBias; }

    // Writes the chosen preset's values (0 lowest .. 4 ultra) into the preferences; 5 (custom) keeps them.
    public static void SetGraphicsQuality()
    {
        int preset = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxQualityPreset);
        if (preset > 4) return;
        GamePrefs.Set(EnumGamePrefs.OptionsGfxVsync, 1);
        GamePrefs.Set(EnumGamePrefs.OptionsGfxUpscalingMode, 1);
        foreach (EnumGamePrefs pref in new[] { EnumGamePrefs.OptionsGfxAAMode, EnumGamePrefs.OptionsGfxReflectionQuality, EnumGamePrefs.OptionsGfxMotionBlur, EnumGamePrefs.OptionsGfxLOD }) GamePrefs.Set(pref, preset);
        GamePrefs.Set(EnumGamePrefs.OptionsGfxReflectedShadows, preset >= 3);
        GamePrefs.Set(EnumGamePrefs.OptionsGfxSsReflections, preset >= 3);
    }
}
