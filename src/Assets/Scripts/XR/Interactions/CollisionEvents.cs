using UnityEngine;
using UnityEngine.Events;

/// <summary>Passes this object's collisions on to what the scene wires, such as VelocityTrackingOnContact.OnCollision.</summary>
public class CollisionEvents : MonoBehaviour
{
    [SerializeField] private UnityEvent<CollisionEventArgs> _collided = new UnityEvent<CollisionEventArgs>();

    private void OnCollisionEnter(Collision collision)
    {
        _collided.Invoke(new CollisionEventArgs(collision));
    }

    private void OnCollisionStay(Collision collision)
    {
        _collided.Invoke(new CollisionEventArgs(collision));
    }
}
