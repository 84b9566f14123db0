// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): quality settings, toggles and toggle groups.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int _level;

        public static int GetQualityLevel() => _level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => _level = index;
    }
}

namespace UnityEngine.UI
{
    public class Toggle : Behaviour
    {
        public bool isOn;
    }

    public class ToggleGroup : Behaviour
    {
        public bool allowSwitchOff;
    }
}
