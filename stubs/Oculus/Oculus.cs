// Stand-in for the Oculus / Meta XR integration (OVRManager, OVRPlugin): there is no headset here, so the plugin
// is not initialized; the manager holds the levels set on it.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public enum ProcessorPerformanceLevel
    {
        PowerSavings,
        SustainedLow,
        SustainedHigh,
        Boost
    }

    public enum FoveatedRenderingLevel
    {
        Off,
        Low,
        Medium,
        High,
        HighTop
    }

    public static OVRManager instance { get; private set; }
    public static ProcessorPerformanceLevel suggestedCpuPerfLevel { get; set; }
    public static ProcessorPerformanceLevel suggestedGpuPerfLevel { get; set; }
    public static FoveatedRenderingLevel foveatedRenderingLevel { get; set; }

    public OVRPlugin.LayerSharpenType sharpenType;

    private void Awake() => instance = this;
}

public static class OVRPlugin
{
    public enum LayerSharpenType
    {
        None,
        Normal,
        Quality,
        Automatic
    }

    public static bool initialized => false;
    public static float systemDisplayFrequency { get; set; } = 72f;
}
