/*
 * Lifts the player onto a ledge when jump is pressed while a downward ray from this object hits a
 * surface that is flat enough. FixedUpdate casts the ray each physics step and records whether the
 * hit surface tilts less than detectAngle from up. When the player is grounded and not already
 * vaulting, Update starts a coroutine. The coroutine makes the rigidbody kinematic and moves the
 * mover from its position to this object's position raised by offsetUp, over jumpCooldown seconds,
 * then turns physics back on.
 */
using System.Collections;
using UnityEngine;

public class VaultAssist : MonoBehaviour
{
    public bool isLeft;
    public float maxHeight;
    public float offsetUp;
    public float offsetForward;

    public bool vaultDetected;
    public int detectAngle;
    public float detectDistance;
    public LayerMask layerMask;
    public LayerMask ignoreRaycast;

    public PlayerMover mover;
    bool isVaulting;

    private void Update()
    {
        if (!isVaulting)
        {
            if (mover.XRIPrimaryInput.FindAction("Jump").IsPressed() ||
            mover.XRISecondaryInput.FindAction("Jump").IsPressed())
            {
                if (vaultDetected && mover.CheckGrounded())
                {
                    Logger.Log("Vaulted");
                    StopCoroutine(VaultCoroutine(transform.position));
                    StartCoroutine(VaultCoroutine(transform.position));
                }
            }
        }
    }

    IEnumerator VaultCoroutine(Vector3 pos)
    {
        isVaulting = true;
        // Physics is turned off so the rigidbody does not fight the scripted movement during the
        // lerp.
        mover.Data.Rb.isKinematic = true;

        Vector3 startPos = mover.transform.position;
        float passedTime = 0;

        pos += Vector3.up * offsetUp;

        while (passedTime < mover.jumpCooldown)
        {
            // The interpolation fraction is the elapsed time divided by jumpCooldown. With a
            // cooldown of 0.5, after 0.25 seconds the mover is halfway to the target.
            mover.transform.position = Vector3.Lerp(startPos, pos, passedTime / mover.jumpCooldown);
            passedTime += Time.deltaTime;
            yield return null;
        }

        isVaulting = false;
        mover.Data.Rb.isKinematic = false;
    }

    void FixedUpdate()
    {
        // The ray only tests layers in ignoreRaycast, and a miss clears vaultDetected.
        if (Physics.Raycast(transform.position, Vector3.down, out RaycastHit hit, detectDistance, ignoreRaycast))
        {
            vaultDetected = Vector3.Angle(hit.normal, Vector3.up) < detectAngle;
        }
        else
        {
            vaultDetected = false;
        }
    }
}
