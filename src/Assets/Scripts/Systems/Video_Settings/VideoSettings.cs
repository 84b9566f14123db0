/*
 * Applies Quest video options chosen through UI toggle groups and saves them with DataSerializer.
 * Awake lets every child toggle group switch fully off, so that Load can set toggles from saved
 * values without a group forcing one toggle back on. Start applies the CPU and GPU performance
 * levels, restores the saved toggles, and then makes the groups require a selection again. Each
 * Change method applies its setting only when it differs from the current one, and then saves it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VideoSettings : MonoBehaviour
{
    /// <summary>
    /// Each entry pairs a UI toggle with the setting value that toggle stands for.
    /// </summary>
    public List<SettingToggle> FidelityToggles = new List<SettingToggle>();
    public List<SettingToggle> FFRToggles = new List<SettingToggle>();
    public List<SettingToggle> FPSToggles = new List<SettingToggle>();
    public List<SharpenToggle> SharpenToggles = new List<SharpenToggle>();
    public OVRManager.ProcessorPerformanceLevel TargetCPUPerfLevel;
    public OVRManager.ProcessorPerformanceLevel TargetGPUPerfLevel;
    private ToggleGroup[] _toggleGroups = null;

    private const string _logStart = "[VideoSettings]";

    #region Configuration
    [Serializable]
    public struct SettingToggle
    {
        public Toggle Toggle;
        public int Value;
    }

    [Serializable]
    public struct SharpenToggle
    {
        public Toggle Toggle;
        public bool Value;
    }
    #endregion

    #region Unity Messages
    private void Awake()
    {
        _toggleGroups = GetComponentsInChildren<ToggleGroup>();

        for (int i = 0; i < _toggleGroups.Length; i++)
        {
            _toggleGroups[i].allowSwitchOff = true;
        }
    }

    private void Start()
    {
        // The suggested performance levels are set before Load runs.
        OVRManager.suggestedCpuPerfLevel = TargetCPUPerfLevel;
        OVRManager.suggestedGpuPerfLevel = TargetGPUPerfLevel;

        Logger.Log($"{_logStart} Default cpu level: {(int)OVRManager.suggestedCpuPerfLevel}");
        Logger.Log($"{_logStart} Default gpu level: {(int)OVRManager.suggestedGpuPerfLevel}");

        Load();

        for (int i = 0; i < _toggleGroups.Length; i++)
        {
            _toggleGroups[i].allowSwitchOff = false;
        }
    }
    #endregion

    #region Settings
    private void Load()
    {
        // When no value is saved, the toggles keep their scene state. With a saved fidelity of 2,
        // only the toggle whose Value is 2 turns on; if no toggle has that value, all of them turn
        // off, which the groups allow at this point.
        if (DataSerializer.TryLoadValue(GeneralSettings.Fidelity, out int fidelity))
        {
            for (int i = 0; i < FidelityToggles.Count; i++)
            {
                bool isOn = FidelityToggles[i].Value.Equals(fidelity);
                FidelityToggles[i].Toggle.isOn = isOn;
            }
        }
        if (DataSerializer.TryLoadValue(GeneralSettings.FFR, out int ffr))
        {
            for (int i = 0; i < FFRToggles.Count; i++)
            {
                bool isOn = FFRToggles[i].Value.Equals(ffr);
                FFRToggles[i].Toggle.isOn = isOn;
            }
        }
        if (DataSerializer.TryLoadValue(GeneralSettings.FPS, out int fps))
        {
            for (int i = 0; i < FPSToggles.Count; i++)
            {
                bool isOn = FPSToggles[i].Value.Equals(fps);
                FPSToggles[i].Toggle.isOn = isOn;
            }
        }
        if (DataSerializer.TryLoadValue(GeneralSettings.Sharpen, out bool sharpenOn))
        {
            for (int i = 0; i < SharpenToggles.Count; i++)
            {
                bool isOn = SharpenToggles[i].Value.Equals(sharpenOn);
                SharpenToggles[i].Toggle.isOn = isOn;
            }
        }
    }

    public void ChangeFidelity(int id)
    {
        // An unchanged level returns without saving anything. The second argument of
        // SetQualityLevel also applies the expensive changes.
        if (QualitySettings.GetQualityLevel() == id)
            return;

        QualitySettings.SetQualityLevel(id, true);

        Logger.Log($"{_logStart} Changing quality level to {id}");
        DataSerializer.Save(GeneralSettings.Fidelity, id);
    }

    public void ChangeFoveation(int id)
    {
        // The id is cast straight to the enum, so toggle values must match the
        // FoveatedRenderingLevel numbers.
        var newLevel = (OVRManager.FoveatedRenderingLevel)id;

        if (OVRManager.foveatedRenderingLevel == newLevel)
            return;

        OVRManager.foveatedRenderingLevel = newLevel;

        Logger.Log($"{_logStart} Changing ffr to {newLevel}");
        DataSerializer.Save(GeneralSettings.FFR, id);
    }

    public void ChangeSharpen(bool on)
    {
        // When the plugin is not initialized, the choice is saved but not applied to OVRManager.
        if (!OVRPlugin.initialized)
        {
            DataSerializer.Save(GeneralSettings.Sharpen, on);
            return;
        }

        OVRPlugin.LayerSharpenType newType = on ? OVRPlugin.LayerSharpenType.Normal : OVRPlugin.LayerSharpenType.None;
        if (OVRManager.instance.sharpenType == newType)
            return;

        OVRManager.instance.sharpenType = newType;

        Logger.Log($"{_logStart} Changing sharpen to {OVRManager.instance.sharpenType}");
        DataSerializer.Save(GeneralSettings.Sharpen, on);
    }

    public void ChangeFPS(int fps)
    {
        // Only targetFrameRate is compared. For example, choosing 72 sets both the frame rate and
        // the headset display frequency to 72 and saves 72.
        if (Application.targetFrameRate == fps)
            return;

        Application.targetFrameRate = fps;
        OVRPlugin.systemDisplayFrequency = fps;

        Logger.Log($"{_logStart} Changing FPS to {Application.targetFrameRate}");
        DataSerializer.Save(GeneralSettings.FPS, fps);
    }
    #endregion
}
