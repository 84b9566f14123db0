using MasterServerToolkit.MasterServer;
using UnityEngine;

public class ClientMasterInteractor : MonoBehaviour
{
    [SerializeField] private ClientToMasterConnector _connector;

    public static ClientMasterInteractor Instance { get; private set; }

    public ClientToMasterConnector Connector => _connector;

    /// <summary>The room that the client plays in, once it has joined one.</summary>
    public RoomInfo CurrentRoom { get; set; }

    public bool ConnectedToPrivateOrCustom => CurrentRoom != null && (!CurrentRoom.IsPublic || CurrentRoom.IsCustom);

    private void Awake()
    {
        Instance = this;
    }
}
