// Stand-in for the game's video options window controller: its combo boxes over GamePrefs, refreshed on open and by the quality preset.
using System;
using UnityEngine;

public class XUiC_OptionsVideo : XUiController
{
    public XUiC_ComboBoxList<string> comboVSync = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxList<string> comboAntiAliasing = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxList<string> comboReflectionQuality = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxBool comboReflectedShadows = new XUiC_ComboBoxBool();
    public XUiC_ComboBoxList<string> comboMotionBlur = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxList<string> comboSSReflections = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxList<string> comboObjectQuality = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxList<string> comboUpscalerMode = new XUiC_ComboBoxList<string>();
    public XUiC_ComboBoxList<string> comboQualityPreset = new XUiC_ComboBoxList<string> { Elements = { "Lowest", "Low", "Medium", "High", "Ultra", "Custom" } };

    public override void Init()
    {
        base.Init();
        comboQualityPreset.OnValueChangedGeneric += _sender => QualityPresetChanged(_sender, GamePrefs.GetInt(EnumGamePrefs.OptionsGfxQualityPreset), comboQualityPreset.SelectedIndex);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        updateGraphicOptions();
    }

    // Shows the saved graphics preferences and makes every graphics option editable.
    public void updateGraphicOptions()
    {
        comboQualityPreset.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxQualityPreset);
        comboVSync.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxVsync);
        comboAntiAliasing.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxAAMode);
        comboReflectionQuality.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxReflectionQuality);
        comboReflectedShadows.Value = GamePrefs.GetBool(EnumGamePrefs.OptionsGfxReflectedShadows);
        comboMotionBlur.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxMotionBlur);
        comboSSReflections.SelectedIndex = GamePrefs.GetBool(EnumGamePrefs.OptionsGfxSsReflections) ? 1 : 0;
        comboObjectQuality.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxLOD);
        comboUpscalerMode.SelectedIndex = GamePrefs.GetInt(EnumGamePrefs.OptionsGfxUpscalingMode);
        comboVSync.enabled = comboAntiAliasing.enabled = comboReflectionQuality.enabled = comboReflectedShadows.enabled = true;
        comboMotionBlur.enabled = comboSSReflections.enabled = comboObjectQuality.enabled = comboUpscalerMode.enabled = true;
    }

    // The player picked a preset: its values go into the preferences and the screen shows them.
    public void QualityPresetChanged(XUiController _sender, int _oldValue, int _newValue)
    {
        GamePrefs.Set(EnumGamePrefs.OptionsGfxQualityPreset, _newValue);
        GameOptionsManager.SetGraphicsQuality();
        updateGraphicOptions();
    }
}
