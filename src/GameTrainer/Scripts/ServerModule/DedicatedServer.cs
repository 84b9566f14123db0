using UnityEngine;

public class DedicatedServer : MonoBehaviour
{
    /// <summary>The room that this server hosts.</summary>
    public RoomInfo RoomInfo { get; set; }

    public bool RoomIsPublic => RoomInfo.IsPublic;
}
