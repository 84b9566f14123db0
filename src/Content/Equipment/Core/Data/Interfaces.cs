/*
 * Contracts for ball counts that can be shaken, swappable visuals, and a double-shot toggle.
 */
using UnityEngine;

public interface IShakeable
{
    int CurrentAmount { get; }
    int Capacity { get; }
}

public interface IVisualsUpdatable
{
    GameObject Visuals { get; }
    void UpdateVisualsState(bool state);
    void UpdateVisualsInfo(VisualsInfo info);
}

public interface IPerkable
{
    void ChangeDoubleShotState(bool state);
}
