/*
 * Gives every test class a fresh engine loop, which is reset again on disposal. It also provides
 * helpers to read a private instance field by reflection and to create a component on a new
 * GameObject named after its type. Parallel runs are off because the loop and the backends hooked
 * to its reset are static.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene, with saved data in a folder of its own.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ProgramTests", Guid.NewGuid().ToString());
    }

    public virtual void Dispose() => EngineLoop.Reset();

    protected static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    protected static T Make<T>(string name = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
