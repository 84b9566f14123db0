/*
 * Switches an XR grab interactable to velocity tracking while it touches objects on the chosen
 * layers, and back to its original movement type afterwards. A contact on a masked layer sets a
 * counter to 100, and each FixedUpdate lowers the counter by one. The mode therefore lasts about
 * 100 physics steps after the last contact, roughly two seconds at the default 0.02-second step.
 * Both paths run only offline, or when this client owns the object and the server does not.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using Unity.Netcode;

[RequireComponent(typeof(XRGrabInteractable), typeof(NetworkObject))]
public class VelocityTrackingOnContact : MonoBehaviour
{
    [SerializeField]
    private LayerMask _mask;
    private const XRBaseInteractable.MovementType _velocityTracking = XRBaseInteractable.MovementType.VelocityTracking;
    /// <summary>
    /// The &amp;&amp; binds tighter than ||, so being offline alone is enough.
    /// </summary>
    private bool LocalOrOffline => Utils.IsOffline || _no.IsOwner && !_no.IsOwnedByServer;

    //Networking
    private NetworkObject _no;

    //Interactions
    private XRGrabInteractable _interactable;

    //Tracking
    private XRBaseInteractable.MovementType _startMovementType;
    private int _contacts;

    private void Awake()
    {
        _no = GetComponent<NetworkObject>();
        _interactable = GetComponent<XRGrabInteractable>();
        // The original movement type is stored so it can be restored once contacts run out.
        _startMovementType = _interactable.movementType;
    }

    private void FixedUpdate()
    {
        if (!LocalOrOffline)
            return;

        _contacts--;

        // The counter reaches -1 only one step after it was 0, and then the original movement type
        // is restored and the counter stays at 0.
        if (_contacts < 0)
        {
            _contacts = 0;
            _interactable.movementType = _startMovementType;
            return;
        }

        _interactable.movementType = _velocityTracking;
    }

    public void OnCollision(CollisionEventArgs args)
    {
        if (!LocalOrOffline)
            return;

        if (Utils.HasLayer(_mask, args.Collision.gameObject.layer))
        {
            // Adding 100 and then capping at 100 always leaves the counter at exactly 100, so
            // repeated hits restart the countdown rather than extending it.
            _contacts += 100;
            if (_contacts > 100)
                _contacts = 100;
        }
    }
}
