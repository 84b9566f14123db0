using UnityEngine;

public class ClientMasterInteractor : MonoBehaviour
{
    public static ClientMasterInteractor Instance { get; private set; }

    /// <summary>The room that the client plays in, once it has joined one.</summary>
    public RoomInfo CurrentRoom { get; set; }

    public bool ConnectedToPrivateOrCustom => CurrentRoom != null && (!CurrentRoom.IsPublic || CurrentRoom.IsCustom);

    private void Awake()
    {
        Instance = this;
    }
}
