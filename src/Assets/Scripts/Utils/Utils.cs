/*
 * Gathers shared helpers: network checks against NetworkManager.Singleton, a layer-mask test and
 * delayed actions. Each delay runs as a coroutine on a hidden runner object that is made on first
 * use and kept across scene loads.
 */
using System;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public static class Utils
{
    private static CoroutineRunner _runner;

    private static CoroutineRunner Runner
    {
        get
        {
            // Unity's == also treats a destroyed runner as null, so a new one is made in that
            // case.
            if (_runner == null)
            {
                _runner = new GameObject("[Utils]").AddComponent<CoroutineRunner>();
                UnityEngine.Object.DontDestroyOnLoad(_runner);
            }

            return _runner;
        }
    }

    /// <summary>
    /// Offline when there is no manager or it is not listening; then IsClient, IsServer and
    /// HasClients are false and LocalPlayerId is 0.
    /// </summary>
    public static bool IsOffline => NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening;
    public static bool IsOnline => !IsOffline;
    public static bool IsClient => IsOnline && NetworkManager.Singleton.IsClient;
    public static bool IsServer => IsOnline && NetworkManager.Singleton.IsServer;
    public static bool IsNotServer => !IsServer;
    public static bool HasClients => IsOnline && NetworkManager.Singleton.ConnectedClientsIds.Count > 0;
    public static ulong LocalPlayerId => IsOnline ? NetworkManager.Singleton.LocalClientId : 0;

    /// <summary>
    /// Layer 3 is bit 1 &lt;&lt; 3 = 8, so a mask with value 8 or 12 contains it.
    /// </summary>
    public static bool HasLayer(LayerMask mask, int layer) => (mask.value & (1 << layer)) != 0;

    public static WaitForSeconds WaitForSeconds(float seconds) => new WaitForSeconds(seconds);

    /// <param name="unscaledTime">Real time instead of game time.</param>
    public static void WaitAndPerform(float seconds, Action action, bool unscaledTime)
    {
        Runner.StartCoroutine(WaitAndPerformCyclicRoutine(seconds, 1, action, unscaledTime));
    }

    public static void WaitAndPerformCyclic(float interval, int times, Action action)
    {
        Runner.StartCoroutine(WaitAndPerformCyclicRoutine(interval, times, action));
    }

    public static void WaitOneFrame(Action action)
    {
        Runner.StartCoroutine(WaitOneFrameRoutine(action));
    }

    private static IEnumerator WaitAndPerformCyclicRoutine(float interval, int times, Action action, bool unscaledTime = false)
    {
        // A times of 0 or less waits for nothing and never calls the action.
        for (int i = 0; i < times; i++)
        {
            // Realtime waits ignore Time.timeScale, so they still finish while the game is paused
            // at scale 0.
            yield return unscaledTime ? new WaitForSecondsRealtime(interval) : WaitForSeconds(interval);
            action?.Invoke();
        }
    }

    private static IEnumerator WaitOneFrameRoutine(Action action)
    {
        // Yielding null resumes on the next frame.
        yield return null;
        action?.Invoke();
    }

    private class CoroutineRunner : MonoBehaviour
    {
    }
}
