/*
 * Sends a hit to the server, which applies it to the target's Player as a non-local hit.
 * PlayerModeInfo holds the room's mode settings for this player.
 */
using Unity.Netcode;
using UnityEngine;

public class PlayerNetwork : NetworkBehaviour
{
    private const string _logStart = "[PlayerNetwork]";

    public PlayerModeInfo PlayerModeInfo { get; set; } = new PlayerModeInfo();

    public void ProcessHit(ulong shooterId, ulong targetId, ulong rtt, Vector3 shootPos, Vector3 hitPos)
    {
        ProcessHitServerRpc(shooterId, targetId, rtt, shootPos, hitPos);
    }

    [ServerRpc]
    private void ProcessHitServerRpc(ulong shooterId, ulong targetId, ulong rtt, Vector3 shootPos, Vector3 hitPos)
    {
        // Dropped silently when not on the server, when targetId is not a connected client, or
        // when that client has no player object; an id that has just disconnected, for example,
        // does nothing.
        if (!IsServer || !NetworkManager.ConnectedClients.TryGetValue(targetId, out NetworkClient target) || target.PlayerObject == null)
        {
            return;
        }

        Logger.Log($"{_logStart} Player {shooterId} hit player {targetId}; rtt: {rtt}");
        target.PlayerObject.GetComponent<Player>().HandleLocalHit(shootPos, hitPos, false);
    }
}

/// <summary>What the room's game mode sets for its players.</summary>
public class PlayerModeInfo
{
    public bool RampingEnabled;
    public float FireRate;
    public bool InfiniteAmmo;
}
