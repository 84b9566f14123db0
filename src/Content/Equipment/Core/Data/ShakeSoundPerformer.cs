/*
 * Plays a random rattle clip when a held object is jerked and still has balls. FixedUpdate
 * estimates velocity from position changes, and Init must supply the shakeable and the
 * interactable first.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>The rattle of the balls inside a loader or a pod.</summary>
public class ShakeSoundPerformer : MonoBehaviour
{
    [SerializeField] private AudioSource _source;
    [SerializeField] private AudioClip[] _clips;
    [SerializeField] private float _shakeAcceleration = 40f;

    private IShakeable _shakeable;
    private XRGrabInteractable _interactable;
    private Vector3 _lastPosition;
    private Vector3 _lastVelocity;

    public void Init(IShakeable shakeable, XRGrabInteractable interactable)
    {
        _shakeable = shakeable;
        _interactable = interactable;
        _lastPosition = transform.position;
    }

    public void ShakeBalls()
    {
        // Nothing plays for an empty container or before Init.
        if (_shakeable == null || _shakeable.CurrentAmount <= 0)
        {
            return;
        }

        // Integer Random.Range excludes the top, so a single clip always gives index 0.
        _source.PlayOneShot(_clips[Random.Range(0, _clips.Length)]);
    }

    private void FixedUpdate()
    {
        // With a 0.02 step, moving 0.02 from rest gives a velocity of 1, then a change of 1 over
        // 0.02 = 50, which is above the 40 threshold.
        Vector3 velocity = (transform.position - _lastPosition) / Time.fixedDeltaTime;
        bool shaken = (velocity - _lastVelocity).magnitude / Time.fixedDeltaTime >= _shakeAcceleration;
        _lastPosition = transform.position;
        _lastVelocity = velocity;

        if (shaken && _interactable != null && _interactable.isSelected)
        {
            ShakeBalls();
        }
    }
}
