/*
 * Tests the vault assist, the rigidbody follower and grab switching on contact, using built
 * players and box colliders. Ground makes a 4 by 1 by 4 box on a named layer. Vault builds a
 * player at the origin whose mover grounds on the Ground layer and reads Jump from two new input
 * assets. It places a VaultAssist at (0, 2, 1) with detectDistance 2 and detectAngle 30, and
 * returns it with the secondary Jump action, which the tests press.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;

public class PlayerBodyTests : EngineTest
{
    private static Collider Ground(Vector3 position, string layer)
    {
        Collider ground = Make<Collider>("Ground");
        ground.gameObject.layer = LayerMask.NameToLayer(layer);
        ground.transform.position = position;
        ground.size = new Vector3(4f, 1f, 4f);
        return ground;
    }

    private static (VaultAssist, InputAction) Vault(Collider ledge)
    {
        Player player = Playground.BuildPlayer("Player", Vector3.zero);
        PlayerMover mover = player.Data.Mover.Set("_groundMask", (LayerMask)LayerMask.GetMask("Ground"));
        mover.XRIPrimaryInput = ScriptableObject.CreateInstance<InputActionAsset>();
        mover.XRISecondaryInput = ScriptableObject.CreateInstance<InputActionAsset>();
        mover.XRIPrimaryInput.AddAction("Jump");
        InputAction jump = mover.XRISecondaryInput.AddAction("Jump");
        VaultAssist vault = Make<VaultAssist>();
        vault.transform.position = new Vector3(0f, 2f, 1f);
        (vault.mover, vault.offsetUp, vault.detectAngle, vault.detectDistance) = (mover, 1f, 30, 2f);
        vault.ignoreRaycast = LayerMask.GetMask("Ledge");
        return (vault, jump);
    }

    [Fact]
    public void GroundedJumpOverADetectedLedgeCarriesThePlayerUp()
    {
        Ground(new Vector3(0f, -0.55f, 0f), "Ground");
        (VaultAssist vault, InputAction jump) = Vault(Ground(new Vector3(0f, 1f, 1f), "Ledge"));
        EngineLoop.Step();
        jump.Press();
        // Ten frames after the press the player moves kinematically; within 20 more it ends at a
        // height between 2.8 and 3 with physics restored.
        EngineLoop.Step(10);
        Assert.True(vault.mover.Data.Rb.isKinematic);

        EngineLoop.Step(20);
        Assert.InRange(vault.mover.transform.position.y, 2.8f, 3f);
        Assert.False(vault.mover.Data.Rb.isKinematic);
    }

    [Fact]
    public void JumpDoesNothingWithoutALedgeOrOffTheGround()
    {
        (VaultAssist vault, InputAction jump) = Vault(Ground(new Vector3(0f, 1f, 1f), "Ledge"));
        jump.Press();
        // Without ground the ledge is still detected, but the player never moves.
        EngineLoop.Step(30);
        Assert.True(vault.vaultDetected);
        Assert.Equal(Vector3.zero, vault.mover.transform.position);
        vault.detectAngle = 0; // the same ledge is now too steep
        EngineLoop.Step();
        Assert.False(vault.vaultDetected);

        Ground(new Vector3(0f, -0.55f, 0f), "Ground");
        // Raised to y 10, the assist no longer detects the ledge, and the grounded player stays
        // put.
        vault.transform.position = new Vector3(0f, 10f, 1f);
        EngineLoop.Step(30);
        Assert.False(vault.vaultDetected);
        Assert.Equal(Vector3.zero, vault.mover.transform.position);
    }

    [Fact]
    public void FollowerTracksItsTargetAndPushesThePlayerOnContact()
    {
        Player player = Playground.BuildPlayer("Player", Vector3.zero);
        player.Data.Rb.velocity = Vector3.right;
        Transform target = new GameObject("Target").transform;
        target.position = new Vector3(0f, 0f, 1f);
        target.rotation = Quaternion.Euler(0f, 90f, 0f);
        RigidbodyFollow follow = Make<RigidbodyFollow>("Hand");
        (follow._data, follow._target, follow._rb, follow.speed, follow.pushForce) = (player.Data, target, follow.gameObject.AddComponent<Rigidbody>(), 10f, 50f);

        // The expected velocity (1, 0, 10) is the player's (1, 0, 0) plus the offset to the target
        // (0, 0, 1) times speed 10; the rotation is copied as is.
        EngineLoop.Step();
        Assert.Equal(new Vector3(1f, 0f, 10f), follow._rb.velocity);
        Assert.Equal(target.rotation, follow.transform.rotation);

        // The push comes from where the follower ended up after the step, scaled by pushForce 50
        // and the fixed time step; the player's velocity must then equal it exactly.
        Vector3 push = (follow._rb.position - target.position) * 50f * Time.fixedDeltaTime;
        follow.gameObject.SendMessage("OnCollisionStay", new Collision(Make<Collider>(), Vector3.zero, Vector3.up));
        EngineLoop.Step();
        Assert.Equal(push, player.Data.Rb.velocity);

        // A kinematic player is not pushed, so a second contact leaves its velocity unchanged.
        player.Data.Rb.isKinematic = true;
        follow.gameObject.SendMessage("OnCollisionStay", new Collision(Make<Collider>(), Vector3.zero, Vector3.up));
        EngineLoop.Step();
        Assert.Equal(push, player.Data.Rb.velocity);
    }

    [Fact]
    public void GrabFollowsByVelocityWhileTouchingTheMaskedLayers()
    {
        var go = new GameObject("Grabbed");
        // Components are added while inactive so the mask and event are set before they are
        // enabled; in Unity, Awake and OnEnable wait for activation.
        go.SetActive(false);
        go.AddComponent<XRGrabInteractable>().movementType = XRBaseInteractable.MovementType.Kinematic;
        var contact = new UnityEngine.Events.UnityEvent<CollisionEventArgs>();
        contact.AddListener(go.AddComponent<VelocityTrackingOnContact>().Set("_mask", (LayerMask)LayerMask.GetMask("Wall")).OnCollision);
        go.AddComponent<CollisionEvents>().Set("_collided", contact);
        go.SetActive(true);
        XRGrabInteractable grab = go.GetComponent<XRGrabInteractable>();

        // A contact on Default, outside the mask, keeps Kinematic movement.
        go.SendMessage("OnCollisionEnter", new Collision(Ground(Vector3.zero, "Default"), Vector3.zero, Vector3.up));
        EngineLoop.Step();
        Assert.Equal(XRBaseInteractable.MovementType.Kinematic, grab.movementType);

        // One contact on Wall switches to VelocityTracking, which still holds 100 frames later and
        // is undone within two more frames.
        go.SendMessage("OnCollisionStay", new Collision(Ground(Vector3.zero, "Wall"), Vector3.zero, Vector3.up));
        EngineLoop.Step(100);
        Assert.Equal(XRBaseInteractable.MovementType.VelocityTracking, grab.movementType);
        EngineLoop.Step(2);
        Assert.Equal(XRBaseInteractable.MovementType.Kinematic, grab.movementType);
    }
}
