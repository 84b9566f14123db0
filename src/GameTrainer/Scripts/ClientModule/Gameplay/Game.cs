/*
 * A scene holder that lets other code reach the dedicated server and game mode set in the
 * inspector.
 */
using UnityEngine;

public class Game : MonoBehaviour
{
    [SerializeField] private DedicatedServer _dedicatedServer;
    [SerializeField] private GameMode _gameMode;

    public DedicatedServer DedicatedServer => _dedicatedServer;
    public GameMode GameMode => _gameMode;
}
