/*
 * Holds the player's movement settings and input assets, and checks for ground below.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerMover : MonoBehaviour
{
    [SerializeField] private PlayerData _data;
    [SerializeField] private float _maxSpeed = 4f;
    [SerializeField] private float _groundCheckDistance = 0.2f;
    [SerializeField] private LayerMask _groundMask;

    public InputActionAsset XRIPrimaryInput;
    public InputActionAsset XRISecondaryInput;
    public Vector3 pullVelocity;
    public float jumpCooldown = 0.5f;

    public float MaxSpeed => _maxSpeed;
    public PlayerData Data => _data;

    /// <summary>A ray down from the player's body finds the ground.</summary>
    public bool CheckGrounded()
    {
        // Casts 0.2 units down from the Rigidbody against _groundMask; an unset mask of 0 hits
        // nothing, so this returns false.
        return Physics.Raycast(_data.Rb.position, Vector3.down, out RaycastHit _, _groundCheckDistance, _groundMask);
    }
}
