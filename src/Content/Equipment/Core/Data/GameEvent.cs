/*
 * An event asset: Raise hands a bool to every current Raised listener.
 */
using UnityEngine;
using UnityEngine.Events;

[CreateAssetMenu(fileName = "NewGameEvent", menuName = "SO/GameEvent", order = 51)]
public class GameEvent : ScriptableObject
{
    public event UnityAction<bool> Raised;

    public void Raise(bool value)
    {
        Raised?.Invoke(value);
    }
}
