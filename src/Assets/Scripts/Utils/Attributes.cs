using System;
using UnityEngine;

/// <summary>An inspector slider from min to max that snaps to step.</summary>
public class SnapRangeAttribute : PropertyAttribute
{
    public readonly float Min;
    public readonly float Max;
    public readonly float Step;

    public SnapRangeAttribute(float min, float max, float step)
    {
        Min = min;
        Max = max;
        Step = step;
    }
}

/// <summary>Marks a string field that holds a scene's name, picked from the build's scenes in the inspector.</summary>
[AttributeUsage(AttributeTargets.Field)]
public class SceneAttribute : PropertyAttribute
{
}
