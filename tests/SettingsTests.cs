/*
 * Tests the video settings screen and the voice chat service. Screen builds VideoSettings under an
 * inactive root, with two toggles per list: fidelity and foveation get 0 and 2, FPS gets 72 and
 * 74, sharpen gets false and true. It activates the root only once these are filled. The first
 * test changes every setting, resets the engine loop as if for the next run, and checks that the
 * second toggle of each list comes back on. The voice chat tests cover one instance kept across
 * scenes and the lookup of audio devices by name.
 */
using System.Collections.Generic;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : EngineTest
{
    private static VideoSettings Screen(out ToggleGroup group)
    {
        var root = new GameObject("Settings");
        // The root stays inactive until the toggle lists are filled, so the component starts with
        // all of them in place.
        root.SetActive(false);
        group = Make<ToggleGroup>("Group", root.transform);
        VideoSettings settings = root.AddComponent<VideoSettings>();
        settings.TargetCPUPerfLevel = OVRManager.ProcessorPerformanceLevel.SustainedHigh;
        foreach (int value in new[] { 0, 2 })
        {
            settings.FidelityToggles.Add(new VideoSettings.SettingToggle { Toggle = Make<Toggle>(), Value = value });
            settings.FFRToggles.Add(new VideoSettings.SettingToggle { Toggle = Make<Toggle>(), Value = value });
            // value + 72 gives 72 and 74.
            settings.FPSToggles.Add(new VideoSettings.SettingToggle { Toggle = Make<Toggle>(), Value = value + 72 });
            // value > 0 gives false for 0 and true for 2.
            settings.SharpenToggles.Add(new VideoSettings.SharpenToggle { Toggle = Make<Toggle>(), Value = value > 0 });
        }

        root.SetActive(true);
        return settings;
    }

    [Fact]
    public void ChangedSettingsApplyAndComeBackOnTheirTogglesInTheNextRun()
    {
        VideoSettings settings = Screen(out ToggleGroup group);
        Assert.True(group.allowSwitchOff);
        settings.ChangeFidelity(2);
        settings.ChangeFoveation(2);
        settings.ChangeFPS(74);
        settings.ChangeSharpen(true);
        // Foveation 2 maps to Medium, and FPS 74 sets both the target frame rate and the display
        // frequency, 74f.
        Assert.Equal((2, OVRManager.FoveatedRenderingLevel.Medium, 74, 74f),
            (QualitySettings.GetQualityLevel(), OVRManager.foveatedRenderingLevel, Application.targetFrameRate, OVRPlugin.systemDisplayFrequency));

        // After the reset, the new screen reads back the values saved above; one step later its
        // toggle group no longer allows switching off, and the set CPU level is applied.
        EngineLoop.Reset();
        settings = Screen(out group);
        EngineLoop.Step();

        Assert.False(group.allowSwitchOff);
        Assert.Equal(OVRManager.ProcessorPerformanceLevel.SustainedHigh, OVRManager.suggestedCpuPerfLevel);
        foreach (var toggles in new[] { settings.FidelityToggles, settings.FFRToggles, settings.FPSToggles })
        {
            Assert.Equal(new[] { false, true }, toggles.ConvertAll(t => t.Toggle.isOn));
        }
        Assert.Equal(new[] { false, true }, settings.SharpenToggles.ConvertAll(t => t.Toggle.isOn));
    }

    [Fact]
    public void AValueAlreadyCurrentIsNotSaved()
    {
        VideoSettings settings = Screen(out _);
        // Passing the values already in effect stores nothing, so neither key can be loaded.
        settings.ChangeFidelity(QualitySettings.GetQualityLevel());
        settings.ChangeFPS(Application.targetFrameRate);
        Assert.False(DataSerializer.TryLoadValue(GeneralSettings.Fidelity, out int _));
        Assert.False(DataSerializer.TryLoadValue(GeneralSettings.FPS, out int _));
    }

    [Fact]
    public void OneVoiceChatLivesAcrossScenesAndIsDisposedOnThisPlatform()
    {
        // The first instance is kept; after one step the second has been destroyed.
        VoiceChat first = Make<VoiceChat>();
        VoiceChat second = Make<VoiceChat>();
        Application.Quit();
        Assert.True(first.Disposed);
        EngineLoop.Step();
        // Unity's overloaded == reports a destroyed object as null.
        Assert.True(second == null);

        // The kept instance survives the scene load and is still the one Instance returns.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Playground");
        Assert.True(first != null);
        Assert.Same(first, VoiceChat.Instance);
    }

    [Fact]
    public async System.Threading.Tasks.Task VoiceChatFindsDevicesByNameOrPartAndSetsThem()
    {
        VoiceChat chat = Make<VoiceChat>();
        VivoxService.Instance.AvailableInputDevices.Add(new VivoxInputDevice("Headset Microphone"));
        VivoxService.Instance.AvailableOutputDevices.Add(new VivoxOutputDevice("Headset Speakers"));

        // With false, a part of the name is enough, so "Microphone" finds "Headset Microphone";
        // with true, the full name is required, so the same search fails.
        Assert.True(chat.TryFindInputDevice("Microphone", false, out VivoxInputDevice input));
        Assert.True(chat.TryFindOutputDevice("Headset Speakers", true, out VivoxOutputDevice output));
        Assert.False(chat.TryFindInputDevice("Microphone", true, out _));
        Assert.False(chat.TryFindOutputDevice("Phones", false, out _));

        // The found devices become the service's active input and output.
        await chat.SetAudioDevices(input, output);
        Assert.Same(input, VivoxService.Instance.ActiveInputDevice);
        Assert.Same(output, VivoxService.Instance.ActiveOutputDevice);
    }
}
