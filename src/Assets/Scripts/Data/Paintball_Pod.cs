/*
 * Runs one networked VR paint pod that the player grabs, opens and tips over to spill paint.
 * Tipped past 100 degrees with the lid open, it spawns fill balls (offline or on non-server peers
 * only), plays particles and a drain sound, and empties. While the server owns the pod, the server
 * deletes it after it sits unused for maxUnuseTime. The owner, or any peer when offline, does the
 * same once the pod has been released, and also deletes an empty, unheld pod after 10 seconds.
 * Visibility syncs through an owner-written network variable, and skin swaps rewire the particles,
 * balls model, animator and LOD renderers.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

public class Paintball_Pod : NetworkBehaviour, IShakeable, IVisualsUpdatable
{
    [SerializeField] private FillBall fillBallTemplate;
    [SerializeField] private int fillBallsAmount;
    [SerializeField] private float fillBallsForce;
    [SerializeField] private List<Collider> _colliders = new();
    [SerializeField] private Transform ballsSpawnPoint;
    [SerializeField] private int spawnFrequency;
    [SerializeField] private GameObject visual;
    [SerializeField] private GameObject grabVolume;

    [SerializeField] private ParticleSystem particles;
    [SerializeField] private ParticleSystem networkParticles;

    [SerializeField] private GameObject ballsModel;
    [SerializeField] private float maxUnuseTime;
    [SerializeField] private XRGrabInteractable _interactable;
    [SerializeField] private ShakeSoundPerformer shakeSoundPerformer;
    [SerializeField, Range(0f, 5f)] private float _networkSpawnDelay;

    private const string _logStart = "[Paintball_Pod]";

    public int capacity;

    public Animator animator;
    private Rigidbody _rb;

    public AudioClip[] drain;
    public AudioClip[] popOpen;
    public AudioSource audioSource;

    private bool lidOpen = false;
    private bool audioPlayed;
    private int currentAmount;

    private Coroutine destroyRoutine;
    private bool _inHand;
    private bool _notUsed = true;
    private float _notUsedPassedTime;
    private Player _owner;

    /// <summary>
    /// The setter acts only on a real change and plays the pop sound only on a change to open.
    /// Remote clients set it from the animator, so they hear the pop too.
    /// </summary>
    private bool LidOpenValue
    {
        get { return lidOpen; }

        set
        {
            if (lidOpen == value)
                return;

            lidOpen = value;

            if (lidOpen)
            {
                PopOpenSound();
            }
        }
    }

    public bool IsLocal => Utils.IsOffline || (Utils.IsOnline && NetworkObject.IsOwner);
    public XRGrabInteractable Interactable => _interactable;
    public int CurrentAmount => currentAmount;
    public int Capacity => capacity;
    public Rigidbody Rigidbody => _rb;
    public bool HaveBalls => currentAmount > 0;
    public bool InHand => _inHand;
    /// <summary>
    /// Needs balls left and the pod turned upside down beyond 100 degrees from world up.
    /// </summary>
    public bool ReadyToSpawn => HaveBalls && CheckView();
    public ShakeSoundPerformer ShakeSoundPerformer => shakeSoundPerformer;

    public GameObject Visuals => visual;

    private LODGroup _lodGroup;
    private NetworkVariable<bool> networkRenderEnabled = new NetworkVariable<bool>(true, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private bool renderEnabled = true;

    private ParticleSystem _requiredParticles;

    public event UnityAction BallsSpillHappened;

    private void Awake()
    {
        _rb = GetComponent<Rigidbody>();
        _lodGroup = GetComponent<LODGroup>();
    }

    private void Start()
    {
        // Offline, the unused timer starts only after the first release. The particles are picked
        // here because InitInteractableState returns early when not online.
        if (Utils.IsOffline)
        {
            _notUsed = false;
            _requiredParticles = particles;
        }

        currentAmount = capacity;
        shakeSoundPerformer.Init(this, _interactable);

        // Stays kinematic until the first release, when OnSelectExited turns physics on.
        _rb.isKinematic = true;
        _rb.interpolation = RigidbodyInterpolation.Interpolate;
    }

    [ClientRpc]
    public void ChangePaintballsColorClientRpc(string paintballName)
    {
        particles.GetComponent<ParticleSystemRenderer>().material.color =
            GetComponent<PaintballsTemplates>().GetTemplateByName(paintballName).MeshRenderer.material.color;
    }

    private bool CheckView()
    {
        Vector3 up = transform.up;
        Vector3 worldUp = Vector3.up;
        // Angle between the pod's up and world up, for example 0 degrees when upright, 90 on its
        // side (no spill) and 180 when inverted (spill).
        float angle = Mathf.Acos(Vector3.Dot(up, worldUp) / (worldUp.magnitude * up.magnitude)) * Mathf.Rad2Deg;
        return angle > 100;
    }

    private void FixedUpdate()
    {
        // While the server owns the pod it counts as unused. A change of ownership restarts the
        // timer, and the server skips the spill and visual logic.
        if (IsServer)
        {
            var notUsed = _notUsed;
            _notUsed = IsOwnedByServer;

            if (_notUsed != notUsed)
            {
                _notUsedPassedTime = 0;
            }

            if (_notUsed)
            {
                NotUsedTimerTick();
            }

            return;
        }

        // Non-owner clients mirror the lid state from the animator's "Opened" bool, which the
        // owner sets in LidOpen.
        if (Utils.IsClient && !IsOwner)
            NetworkAnimate();

        // Runs each FixedUpdate, but ParticleRain sets currentAmount to 0, so it spills once per
        // fill.
        if (ReadyToSpawn && LidOpenValue)
        {
            ParticleRain();
        }

        // Offline uses the local flag; online uses the owner's synced value.
        bool _renderEnabled = Utils.IsOffline ? renderEnabled : networkRenderEnabled.Value;

        if (visual.activeInHierarchy != _renderEnabled)
            visual.SetActive(_renderEnabled);

        if (IsOwner || Utils.IsOffline)
        {
            // Started at most once, because destroyRoutine is never cleared.
            if (!_inHand && !HaveBalls && destroyRoutine == null)
                destroyRoutine = StartCoroutine(DestroyRoutine(10));

            // On the owner, OnSelectExited sets _notUsed, so the timer runs only after release.
            if (_notUsed)
            {
                NotUsedTimerTick();
            }
        }
    }

    private void NetworkAnimate()
    {
        LidOpenValue = animator.GetBool("Opened");
    }

    private void ParticleRain()
    {
        if (Utils.IsOffline || Utils.IsNotServer)
        {
            Utils.WaitAndPerformCyclic(0.1f, fillBallsAmount, () =>
            {
                FillBall fillBall = Instantiate(fillBallTemplate, ballsSpawnPoint.position, Quaternion.identity);
                // Integer division drops any remainder: with capacity 100 and 3 balls, each gets
                // 33.
                int fillBallCapacity = capacity / fillBallsAmount;
                fillBall.Init(fillBallCapacity);
                fillBall.Rigidbody.AddForce(transform.up * fillBallsForce, ForceMode.Impulse);

                Logger.Log($"{_logStart} [ParticleRain] Capacity / fillBallsAmount: {fillBallCapacity}");
            });

            // Fires only where balls were spawned.
            BallsSpillHappened?.Invoke();
        }

        if (_requiredParticles != null)
        {
            _requiredParticles.Play();
        }

        // Emptying makes HaveBalls false, which stops further spills until Fill.
        currentAmount = 0;
        ballsModel.SetActive(false);

        // audioPlayed is never reset, so the drain sound plays once for the pod's lifetime.
        if (!audioPlayed)
        {
            DrainSound();
        }
    }

    [ContextMenu("Fill")]
    public void Fill()
    {
        // Refills to a fixed 100 and shows the balls model again, so the pod can spill once more.
        currentAmount = 100;
        particles.Stop();
        ballsModel.SetActive(true);
    }

    /// <summary>
    /// Grabbing stops the unused timer. Being in hand and the owner are recorded only when the
    /// selecting interactor has a HandController.
    /// </summary>
    public void OnSelectEntered()
    {
        _notUsed = false;
        _notUsedPassedTime = 0;

        if (_interactable.selectingInteractor != null &&
            _interactable.selectingInteractor.transform.TryGetComponent(out HandController controller))
        {
            _inHand = true;
            _owner = controller.Player;
        }
    }

    /// <summary>
    /// Releasing turns physics on and restarts the unused countdown.
    /// </summary>
    public void OnSelectExited(SelectExitEventArgs eventArgs)
    {
        _rb.isKinematic = false;
        _inHand = false;

        _notUsed = true;
    }

    /// <summary>
    /// Adds frame time each FixedUpdate. Past maxUnuseTime, for example 30 seconds, it clears the
    /// flag and deletes the pod.
    /// </summary>
    private void NotUsedTimerTick()
    {
        if (_notUsedPassedTime >= maxUnuseTime)
        {
            _notUsed = false;
            _notUsedPassedTime = 0;
            Delete();
        }
        else
            _notUsedPassedTime += Time.deltaTime;
    }

    public void ChangeCollidersActiveState(bool state)
    {
        for (int i = 0; i < _colliders.Count; i++)
        {
            _colliders[i].enabled = state;
        }
    }

    private IEnumerator DestroyRoutine(float waitTime)
    {
        yield return Utils.WaitForSeconds(waitTime);
        Delete();
    }

    /// <summary>
    /// Online, the server destroys the pod only if it owns it. A client deletes it only if the
    /// pod's owner is the local player, and does so through that Player. Offline, it destroys the
    /// pod directly.
    /// </summary>
    private void Delete()
    {
        if (Utils.IsOnline)
        {
            if (IsServer)
            {
                if (IsOwnedByServer)
                    Destroy(gameObject);
            }
            else
            {
                NetworkObject localPlayer = NetworkManager.Singleton.LocalClient.PlayerObject;
                if (OwnerClientId == localPlayer.OwnerClientId)
                {
                    // if _owner is null, try to get it
                    if (_owner == null)
                        _owner = localPlayer.GetComponent<Player>();

                    // destroy and update needed data
                    _owner.DestroyOwnPod(this);
                }
            }
        }
        else
            Destroy(gameObject);
    }

    [ServerRpc]
    public void DeleteServerRpc()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Toggles the lid and writes the state to the animator, which remote clients poll.
    /// </summary>
    public void LidOpen()
    {
        LidOpenValue = !LidOpenValue;
        animator.SetBool("Opened", LidOpenValue);
    }

    public void DrainSound()
    {
        audioPlayed = true;
        // The int overload of Random.Range excludes the maximum, so any clip in the array can be
        // picked.
        audioSource.clip = drain[UnityEngine.Random.Range(0, drain.Length)];
        audioSource.PlayOneShot(audioSource.clip, 0.5f);
    }

    private void PopOpenSound()
    {
        audioSource.clip = popOpen[UnityEngine.Random.Range(0, popOpen.Length)];
        audioSource.PlayOneShot(audioSource.clip);
    }

    public void UpdateVisualsState(bool state)
    {
        visual.SetActive(state);
        renderEnabled = state;

        // Only the owner may write the network variable; other peers apply it in FixedUpdate.
        if (IsOwner)
        {
            networkRenderEnabled.Value = state;
        }
    }

    public void UpdateLayer(bool pod)
    {
        int layer = pod ? LayerMask.NameToLayer("Pod") : LayerMask.NameToLayer("Interactable");
        gameObject.layer = layer;
        grabVolume.layer = layer;
    }

    /// <summary>
    /// The server never shows owner particles. Clients choose by current ownership, and ownership
    /// changes below update it.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        if (IsServer)
        {
            transform.localScale = Vector3.one;
            InitInteractableState(false);

            return;
        }

        InitInteractableState(IsOwner);
    }

    public override void OnGainedOwnership()
    {
        InitInteractableState(true);
    }

    public override void OnLostOwnership()
    {
        InitInteractableState(false);
    }

    private void InitInteractableState(bool isOwner)
    {
        if (!Utils.IsOnline)
            return;

        if (_interactable == null)
            _interactable = GetComponent<XRGrabInteractable>();

        // The owner shows the local particles; everyone else shows the network particles, which
        // ParticleRain then plays.
        networkParticles.gameObject.SetActive(!isOwner);
        particles.gameObject.SetActive(isOwner);
        _requiredParticles = isOwner ? particles : networkParticles;
    }

    public void UpdateVisualsInfo(VisualsInfo info)
    {
        if (info is PodSkinInfo podVisuals)
        {
            // Every later reference to visuals, particles and balls model now points into the new
            // skin.
            visual = podVisuals.gameObject;
            particles = podVisuals.Particles;
            networkParticles = podVisuals.NetworkParticles;
            _requiredParticles = IsLocal ? particles : networkParticles;
            ballsModel = podVisuals.BallsModel;

            // The animator is disabled and its avatar cleared, then re-enabled with the skin's
            // avatar one frame later, if the animator still exists.
            animator.avatar = null;
            animator.enabled = false;

            Utils.WaitOneFrame(() =>
            {
                if(animator != null)
                {
                    animator.enabled = true;
                    animator.avatar = podVisuals.Avatar;
                }
            });

            // LOD 0 is rebuilt with the skin's skinned mesh and balls renderer, and SetLODs
            // replaces the group with this single level.
            var lods = _lodGroup.GetLODs()[0];
            lods.renderers = new Renderer[2];
            lods.renderers[0] = podVisuals.GetComponentInChildren<SkinnedMeshRenderer>();
            lods.renderers[1] = podVisuals.BallsModel.GetComponent<MeshRenderer>();

            _lodGroup.SetLODs(new LOD[] { lods });
            
            Logger.Log($"{_logStart} [Player {OwnerClientId}] Visuals info was updated!", this);
        }
    }
}
