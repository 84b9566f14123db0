/*
 * Moves a Rigidbody toward a target transform on every physics step while carrying along the
 * velocity of the player's Rigidbody. While it touches something, it pushes the player away.
 */
using UnityEngine;

public class RigidbodyFollow : MonoBehaviour
{
    public PlayerData _data;

    public Transform _target;
    public float speed;
    public bool canPush = true;
    public Rigidbody _rb;
    public float pushForce;

    void Start()
    {
        _rb.maxAngularVelocity = 20f;
    }

    void FixedUpdate()
    {
        FollowTarget();
    }

    private void OnCollisionStay(Collision collision)
    {
        if (canPush)
        {
            Vector3 dir = _target.position - _rb.position;

            // -dir points from the target toward this body; the player's velocity is then zeroed,
            // so only this force moves it.
            _data.Rb.AddForce(-dir * pushForce);
            if (!_data.Rb.isKinematic)
                _data.Rb.velocity = Vector3.zero;
        }
    }

    void FollowTarget()
    {
        Vector3 dir = _target.position - _rb.position;

        _rb.MoveRotation(_target.rotation);

        // AddForce takes effect at the next simulation step, so the velocity reset below does not
        // cancel it. The body ends up at the player's velocity plus dir × speed.
        _rb.AddForce(dir * speed, ForceMode.VelocityChange);
        _rb.velocity = Vector3.zero;
        _rb.velocity += _data.Rb.velocity;
        _rb.angularVelocity = Vector3.zero;
    }
}
