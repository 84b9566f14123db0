/*
 * Relays NetworkManager's client connect and disconnect callbacks as its own events, passing the
 * client id through.
 */
using Unity.Netcode;
using UnityEngine.Events;

/// <summary>Tells the game mode's parts when a player connects to this server or leaves it.</summary>
public class ClientServerInteractor
{
    private readonly NetworkManager _networkManager;

    public event UnityAction<ulong> PlayerConnected;
    public event UnityAction<ulong> PlayerDisconnected;

    public ClientServerInteractor(NetworkManager networkManager)
    {
        _networkManager = networkManager;
        // Subscribed at construction, so the manager must already exist then.
        _networkManager.OnClientConnectedCallback += OnClientConnected;
        _networkManager.OnClientDisconnectCallback += OnClientDisconnected;
    }

    public void Dispose()
    {
        // Dispose must be called to unsubscribe; otherwise the manager keeps calling into this
        // instance.
        _networkManager.OnClientConnectedCallback -= OnClientConnected;
        _networkManager.OnClientDisconnectCallback -= OnClientDisconnected;
    }

    private void OnClientConnected(ulong id) => PlayerConnected?.Invoke(id);

    private void OnClientDisconnected(ulong id) => PlayerDisconnected?.Invoke(id);
}
