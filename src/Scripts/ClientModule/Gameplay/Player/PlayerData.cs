/*
 * Points from a player to its Rigidbody and PlayerMover.
 */
using UnityEngine;

public class PlayerData : MonoBehaviour
{
    [SerializeField] private Rigidbody _rb;
    [SerializeField] private PlayerMover _mover;

    public Rigidbody Rb => _rb;
    public PlayerMover Mover => _mover;
}
