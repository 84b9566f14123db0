/*
 * The networked player: keeps its data and network parts, counts the hits it takes and reports
 * shots and hits through events. IgnoreCollider and DestroyOwnPod act on its colliders and on a
 * pod.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

public class Player : NetworkBehaviour
{
    [SerializeField] private PlayerData _data;
    [SerializeField] private PlayerNetwork _network;

    private const string _logStart = "[Player]";

    public event UnityAction<Vector3> PlayerShotHappened;
    public event UnityAction<Vector3, Vector3> HitHappened;

    public bool InputActive { get; set; } = true;
    public PlayerData Data => _data;
    public PlayerNetwork Network => _network;
    public int HitsTaken { get; private set; }

    public void IgnoreCollider(Collider other)
    {
        // Passing true includes inactive children, so disabled colliders also stop colliding with
        // other.
        foreach (Collider collider in GetComponentsInChildren<Collider>(true))
        {
            Physics.IgnoreCollision(collider, other);
        }
    }

    public void OnPlayerShotHappened(Vector3 hitPos)
    {
        Logger.Log($"{_logStart} Player {OwnerClientId} hit a player at {hitPos}");
        PlayerShotHappened?.Invoke(hitPos);
    }

    public void HandleLocalHit(Vector3 shootPos, Vector3 hitPos, bool local)
    {
        // Counted before the event, so HitHappened listeners see the new total.
        HitsTaken++;
        Logger.Log($"{_logStart} Player {OwnerClientId} is hit at {hitPos}, shot from {shootPos}; local: {local}");
        HitHappened?.Invoke(shootPos, hitPos);
    }

    public void DestroyOwnPod(Paintball_Pod pod)
    {
        pod.DeleteServerRpc();
    }
}
