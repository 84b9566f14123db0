/*
 * Drives one fired paintball. Once BeingShot(true) is called, it plays a whistle, stretches its
 * mesh along its velocity, and starts a maximum-lifetime timer. On a collision it either rebounds
 * or splats, painting surfaces and splashing on players. For the local player's ball online, a
 * player hit is sent through the owner's Network.ProcessHit; offline, the hit player handles the
 * hit itself. Init should run before the ball flies so the owner ignores its collider and, for
 * local balls, receives PlayerShot.
 */
using System;
using System.Collections;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody))]
public class Paintball : NetworkBehaviour
{
    [SerializeField] private CollisionPainter painter = null;
    [SerializeField] private ParticleSystem decal = null;
    [SerializeField] private LayerMask spawnDecalMask = 0;
    [SerializeField] private AudioSource source = null;

    [SerializeField, SnapRange(0f, 100f, 1f)] private int reboundChance = 0;
    [SerializeField] private AnimationCurve _hitAngleResponceCurve = null;
    [SerializeField, SnapRange(0f, 1f, 0.05f)] private float hitVelocityAbsorbtion = 0;
    [SerializeField] private float bounceDistance = 20;
    [SerializeField, SnapRange(0f, 100f, 1f)] private int bounceChance = 25;
    public AudioClip[] whistle = null;

    [SerializeField] private Rigidbody rb = null;
    [SerializeField] private Collider col = null;
    [SerializeField] private MeshRenderer _renderer = null;
    [SerializeField] private float stretchScale = 0;
    [SerializeField] private Decal_Splash Splash = null;

    [SerializeField] private float _collisionLifetime = 0;
    [SerializeField] private float _maxLifetime = 0;

    private const string _logStart = "[Paintball]";

    public Collider Collider => col;
    public Rigidbody Rigidbody => rb;
    public MeshRenderer MeshRenderer => _renderer;
    public Decal_Splash DecalSplash => Splash;

    public event UnityAction<Vector3> PlayerShot;

    private bool isShot = false;

    private bool _localPlayerBall = false;
    private Player _owner = null;
    private Vector3 _shootPos = Vector3.zero;
    private bool _collisionEntered = false;

    /// <summary>
    /// The owner ignores this collider so the ball does not hit its shooter. PlayerShot is only
    /// wired to the owner when the ball belongs to the local player.
    /// </summary>
    public void Init(bool localPlayerBall, Player owner)
    {
        _localPlayerBall = localPlayerBall;
        _owner = owner;

        if (_owner != null)
        {
            _owner.IgnoreCollider(col);
        }

        if (_localPlayerBall && _owner != null)
        {
            PlayerShot += _owner.OnPlayerShotHappened;
        }
    }

    public void InitShootPos(Vector3 shootPos)
    {
        _shootPos = shootPos;
    }

    /// <summary>
    /// Runs for every ball with an owner, including remote ones; removing a handler that was never
    /// added does nothing in C#.
    /// </summary>
    private void OnDisable()
    {
        if (_owner != null)
        {
            PlayerShot -= _owner.OnPlayerShotHappened;
        }
    }

    private void Start() => rb.isKinematic = false;

    private void FixedUpdate()
    {
        // Below 3 units/s the mesh is reset to unit scale. Above it, the mesh faces along the
        // velocity and its z scale is speed times stretchScale, for example 50 × 0.02 = 1.
        if (rb.velocity.magnitude > 3f)
        {
            _renderer.transform.forward = rb.velocity;

            Vector3 scale = new Vector3(1, 1, rb.velocity.magnitude * stretchScale);
            _renderer.transform.localScale = scale;
        }
        else
            _renderer.transform.localScale = Vector3.one;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (isShot)
        {
            // Vector3.Angle gives 0 to 180 degrees, so this maps it to 0 to 2 (45° becomes 0.5)
            // before the curve reshapes it.
            float angle = Vector3.Angle(rb.velocity, collision.contacts[0].normal) / 90;
            angle = _hitAngleResponceCurve.Evaluate(angle);
            // The integer Random.Range(1, 101) rolls 1 to 100. With reboundChance 40 and a curve
            // output of 0.5, the threshold is 20, so the ball rebounds about 20% of the time.
            bool rebound = UnityEngine.Random.Range(1, 101) <= (reboundChance * angle);

            // Paintball-to-paintball contacts only disable that pair's collision. The early return
            // also skips the lifetime timer at the end of this method.
            if (collision.gameObject.TryGetComponent(out Paintball otherPaintball))
            {
                Physics.IgnoreCollision(col, otherPaintball.Collider);
                return;
            }
            else
            {
                source.Stop();

                if (collision.transform.root.CompareTag("Player"))
                {
                    Vector3 hitPos = collision.GetContact(0).point;
                    bool isBounce = false;

                    // Only the local player's own ball can turn a long shot into a bounce. If the
                    // hit is at least bounceDistance from _shootPos and passes the bounceChance
                    // roll, it forces a rebound and registers no hit.
                    if (_localPlayerBall)
                    {
                        float distance = Vector3.Distance(_shootPos, hitPos);
                        if (distance >= bounceDistance)
                        {
                            Logger.Log($"{_logStart} Bounce distance reached - {distance}");

                            if (UnityEngine.Random.Range(1, 101) <= bounceChance)
                            {
                                Logger.Log($"{_logStart} Should bounce!");

                                isBounce = true;
                                rebound = true;
                            }
                        }
                    }

                    if (!isBounce)
                    {
                        Player otherPlayer = collision.transform.root.GetComponent<Player>();
                        // PlayerShot fires when the tagged root has no Player component, or when
                        // the game is offline.
                        if (otherPlayer == null || Utils.IsOffline) 
                        {
                            PlayerShot?.Invoke(hitPos);
                        }

                        if (otherPlayer != null)
                        {
                            if (_localPlayerBall)
                            {
                                if (Utils.IsOnline)
                                {
                                    Collider collider = collision.collider;
                                    // Takes the transport's RTT for client id 0 and halves it with
                                    // integer division, so 81 becomes 40, before passing it to
                                    // ProcessHit.
                                    ulong rtt = NetworkManager.Singleton.NetworkConfig.NetworkTransport.GetCurrentRtt(0);
                                    rtt /= 2;

                                    Logger.Log($"{_logStart} Hit player {otherPlayer.OwnerClientId}; Hitbox name: {collider.gameObject.name}; Hit pos: {hitPos}; Rtt: {rtt}");
                                    Logger.Log($"{_logStart} Calling ProcessHit!");

                                    _owner.Network.ProcessHit(_owner.OwnerClientId, otherPlayer.OwnerClientId, rtt, _shootPos, hitPos);
                                }
                            }
                            else
                            {
                                // A ball that is not the local player's only applies hits offline,
                                // by having the hit player handle them locally.
                                if (Utils.IsOffline)
                                {
                                    otherPlayer.HandleLocalHit(_shootPos, hitPos, true);
                                }
                            }
                        }
                    }

                    // Runs for bounces too, where rebound is true, so the ball keeps flying with
                    // reduced speed instead of splatting.
                    HandleHit(true, collision, rebound);                   
                }
                else
                {
                    HandleHit(false, collision, rebound);
                }
            }
        }

        // Any collision, even before BeingShot, starts the shorter _collisionLifetime timer and
        // marks the ball as collided. Unity cannot start coroutines on an inactive object, hence
        // the check.
        if (gameObject.activeSelf)
        {
            _collisionEntered = true;
            StartCoroutine(Destroy(_collisionLifetime, true));
        }
    }

    /// <summary>
    /// Both branches disable the collider, so a ball reacts to at most one further contact. A splat
    /// also freezes and hides the ball. On surfaces it moves the ball 0.02 off the contact point
    /// along the normal, plays a decal if the layer is in spawnDecalMask, and paints. A rebound
    /// only scales the velocity; for example, 0.3 keeps 30%.
    /// </summary>
    private void HandleHit(bool isPlayer, Collision collision, bool rebound)
    {
        if (!rebound)
        {
            col.enabled = false;
            rb.isKinematic = true;
            _renderer.enabled = false;

            if (isPlayer)
            {
                Splash.PlaySplash(collision.GetContact(0).normal, true);
            }
            else
            {
                transform.forward = collision.contacts[0].normal;
                transform.position = collision.contacts[0].point;
                transform.position += transform.forward * 0.02f;

                if (Utils.HasLayer(spawnDecalMask, collision.gameObject.layer))
                {
                    decal.Play();
                }

                Splash.PlaySplash(collision.GetContact(0).normal, false);
                painter.Paint(collision);
            }
        }
        else
        {
            col.enabled = false;
            rb.velocity *= hitVelocityAbsorbtion;
        }
    }

    /// <summary>
    /// Two timers can be pending at once. The max-lifetime run stands down if a collision already
    /// happened, leaving removal to the collision timer. Whichever run destroys the object stops
    /// the other first.
    /// </summary>
    private IEnumerator Destroy(float waitTime, bool triggeredByCollision)
    {
        yield return Utils.WaitForSeconds(waitTime);

        if (!triggeredByCollision)
        {
            if (_collisionEntered)
            {
                yield break;
            }
        }

        StopAllCoroutines();
        Destroy(gameObject);
    }

    /// <summary>
    /// isShot gates all hit handling in OnCollisionEnter, so a ball never marked as shot only gets
    /// the collision lifetime timer.
    /// </summary>
    public void BeingShot(bool state)
    {
        isShot = state;

        if (isShot)
        {
            PlayWhistle();
            StartCoroutine(Destroy(_maxLifetime, false));
        }
    }

    public void PlayWhistle()
    {
        if (source.enabled) {
            // The integer Random.Range excludes its upper bound, so any clip in whistle can be
            // picked.
            source.clip = whistle[UnityEngine.Random.Range(0, whistle.Length)];
            source.Play();
        }
    }

    public override void OnDestroy()
    {
        StopAllCoroutines();
        base.OnDestroy();
    }
}
