/*
 * Creates the ClientServerInteractor in Start, then fires the UnityEvent so that listeners can
 * read the property; OnDestroy disposes it.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class GameMode : MonoBehaviour
{
    [SerializeField] private UnityEvent _clientServerInteractorAvailable = new UnityEvent();

    public ClientServerInteractor ClientServerInteractor { get; private set; }

    private void Start()
    {
        ClientServerInteractor = new ClientServerInteractor(NetworkManager.Singleton);
        _clientServerInteractorAvailable.Invoke();
    }

    private void OnDestroy()
    {
        // The null check covers destruction before Start ran.
        ClientServerInteractor?.Dispose();
    }
}
