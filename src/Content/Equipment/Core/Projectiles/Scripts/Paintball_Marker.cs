/*
 * A networked paintball marker held through XR grab interaction. The owning client fires locally,
 * spawning paintballs with random spread and muzzle energy, and sends each shot's parameters to
 * the server by ServerRpc. The server stores them in server-written network variables and bumps a
 * shot counter; each non-owner client replays a shot in FixedUpdate when its local counter falls
 * behind. Ramping mode keeps firing at the fire-rate interval after a quick run of trigger pulls.
 * Render and plug state are owner-written network variables that every client applies to its
 * visuals and plug layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

public class Paintball_Marker : NetworkBehaviour, IPerkable, IVisualsUpdatable
{
    [SerializeField] private MarkerStats _stats;
    [SerializeField] private bool _rampingMode;
    /// <summary>
    /// Longest time, in seconds since the last trigger pull as counted by ShotTimer, for a ramping
    /// streak to survive; past it the streak and ramping reset.
    /// </summary>
    [SerializeField] private float rampingStage;
    [SerializeField] private Paintball _paintballTemplate;
    [SerializeField] private GameObject _transform;
    [SerializeField] private GameObject _visuals;
    [SerializeField] private GameObject _barrelPlug;
    [SerializeField] private LayerMask _environmentMask;
    [SerializeField] private GameObject _mainVolume;
    [SerializeField] private GameObject _mainAttach;
    [SerializeField] private GameObject _secondaryVolume;
    [SerializeField] private GameObject _secondHandGrab;
    [SerializeField] private Collider _barrelCollider;
    [SerializeField] private GameEvent _shotHappened;
    [SerializeField] private Mesh _mesh;
    [SerializeField] private MarkerBox _physicsBox;
    [SerializeField] private MarkerGrabDirectionManager _grabDirectionManager;
    /// <summary>
    /// When false, Update never runs UpdateRamping, so shots come only from Shoot.
    /// </summary>
    [SerializeField] private bool _rampingAvailable = true;
    public Animator animator;
    private const string _boltAnimationStateName = "Armature|Bolt_Action";

    private Paintball_Loader _loader;
    private Paintball_Barrel _barrel;

    private bool _shooting;
    private Rigidbody _rigidbody;
    private XRGrabInteractable _interactable;
    private XRBaseInteractable _secondInteractable;

    private int _layerVisible;
    private int _layerInvisible;
    private Player _owner;
    private bool _doubleShotActive;
    private float _playerSpeedPercent;
    private LODGroup _lodGroup;
    /// <summary>
    /// Inspector value of _rampingMode captured in Awake; UpdateRamping uses it to decide whether
    /// public online modes may change _rampingMode.
    /// </summary>
    private bool _rampingModeStart;
    private bool renderEnabled = true;
    private EquipmentSkin _skin;
    /// <summary>
    /// Count of remote shots already replayed on this client, compared against networkShootCount;
    /// only non-owner clients advance it.
    /// </summary>
    private int shootCount;
    /// <summary>
    /// False until ChangePlugState(false) runs, which Start does offline; while false CanShoot
    /// always fails.
    /// </summary>
    private bool canShoot;
    private InteractableVelocityMover _velocityMover;
    private const string _logStart = "[Paintball_Marker]";
    internal bool moving;
    private float timeSinceLastTriggerPull;
    private float timeSinceLastShot;
    private int shotsInaRowForRamping;
    private bool useRamping;
    /// <summary>
    /// Smoothed spread bonus from prone pulling; it moves only when CalculateSpreadFactor runs,
    /// i.e. on each fired ball.
    /// </summary>
    private float pronePullingBoost;

    /// <summary>
    /// Written only by the server inside NetworkShootHappenedServerRpc; the counter is the signal
    /// and the other four hold the latest shot's parameters.
    /// </summary>
    private NetworkVariable<int> networkShootCount = new(writePerm: NetworkVariableWritePermission.Server, readPerm: NetworkVariableReadPermission.Everyone);
    private NetworkVariable<Vector3> networkBarrelPosition = new(writePerm: NetworkVariableWritePermission.Server, readPerm: NetworkVariableReadPermission.Everyone);
    private NetworkVariable<Vector3> networkBarrelForward = new(writePerm: NetworkVariableWritePermission.Server, readPerm: NetworkVariableReadPermission.Everyone);
    private NetworkVariable<Vector3> networkSpread = new(writePerm: NetworkVariableWritePermission.Server, readPerm: NetworkVariableReadPermission.Everyone);
    private NetworkVariable<float> networkMuzzleEnergy = new(writePerm: NetworkVariableWritePermission.Server, readPerm: NetworkVariableReadPermission.Everyone);
    /// <summary>
    /// Owner-written, so only the owning client's UpdateVisualsState and ChangePlugState can change
    /// these two.
    /// </summary>
    private NetworkVariable<bool> networkRenderEnabled = new(true, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private NetworkVariable<bool> networkPlugEnabled = new(true, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    public event UnityAction ShotHappened;
    public event UnityAction<Paintball> ServerShotHappened;
    public event UnityAction SelectEntered;

    public Rigidbody Rigidbody => _rigidbody;
    public XRGrabInteractable Interactable => _interactable;
    public MarkerStats Stats => _stats;
    public Paintball_Loader Loader => _loader;
    public GameObject Visuals => _visuals;
    public Player Owner => _owner;
    /// <summary>
    /// True offline, or online when this client owns the marker and the owner is not the server.
    /// </summary>
    public bool LocalOrOffline => Utils.IsOffline || (IsOwner && !IsOwnedByServer);

    private void Awake()
    {
        _rampingModeStart = _rampingMode;

        _layerVisible = gameObject.layer;
        _layerInvisible = LayerMask.NameToLayer("TransparentFX");

        _rigidbody = GetComponent<Rigidbody>();
        _loader = GetComponentInChildren<Paintball_Loader>();
        _barrel = GetComponentInChildren<Paintball_Barrel>();
        _interactable = GetComponent<XRGrabInteractable>();
        _secondInteractable = _secondHandGrab.GetComponent<XRBaseInteractable>();
        _velocityMover = GetComponent<InteractableVelocityMover>();
        _lodGroup = GetComponent<LODGroup>();
        _skin = GetComponent<EquipmentSkin>();

        // Online, interaction stays off until ownership is known; Init and OnNetworkSpawn turn it
        // back on for the owner.
        if (Utils.IsOnline)
        {
            transform.localScale = Vector3.one;
            InitInteractableState(false);
        }
    }

    private void Start()
    {
        _loader.Init(this);
        _rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        // Offline the marker starts loaded with the plug out, so it can fire at once.
        if (Utils.IsOffline)
        {
            _loader.Fill();
            ChangePlugState(false);
        }
    }

    public void Init(Player player)
    {
        _owner = player;

        if (Utils.IsOnline)
            InitInteractableState(IsOwner);
    }

    private void FixedUpdate()
    {
        // The server only relays shots, so it skips replay, visuals and physics.
        if (Utils.IsServer)
            return;

        // One replay per tick, using the latest parameters, and the counter jumps to the network
        // value: local 3 and network 5 spawn one ball and set shootCount to 5.
        if (!IsOwner && Utils.IsOnline && shootCount < networkShootCount.Value)
        {
            NetworkShootRoutine();
            shootCount = networkShootCount.Value;
        }

        bool enabled = Utils.IsOnline ? networkRenderEnabled.Value : renderEnabled;

        if (_visuals.activeInHierarchy != enabled)
        {
            _visuals.SetActive(enabled);
            _loader.Visuals.SetActive(enabled);
        }

        UpdatePlugLayer();

        // The owner makes the body kinematic while either grab point is held; a preset skin keeps
        // it kinematic always and returns early.
        if (LocalOrOffline)
        {
            if (_skin.PresetSkin)
            {
                _rigidbody.isKinematic = true;
                return;
            }

            bool isSelecting = _interactable.interactorsSelecting.Count > 0;
            bool isSelectingSecondary = _secondInteractable.interactorsSelecting.Count > 0;
            _rigidbody.isKinematic = isSelecting || isSelectingSecondary;
        }
    }

    private void Update()
    {
        // Non-owners online never ramp; their shots arrive through replay.
        if (Utils.IsOnline && !IsOwner)
            return;

        if (_rampingAvailable)
            UpdateRamping();
    }

    private void UpdateRamping()
    {
        // Private or custom lobbies always follow the player's mode setting; elsewhere it applies
        // only if the marker started in ramping mode.
        if (Utils.IsOnline && _owner != null)
        {
            if (ClientMasterInteractor.Instance.ConnectedToPrivateOrCustom)
                _rampingMode = _owner.Network.PlayerModeInfo.RampingEnabled;

            else if (_rampingModeStart)
                _rampingMode = _owner.Network.PlayerModeInfo.RampingEnabled;
        }

        if (!_rampingMode)
            return;

        // ShotTimer adds frame time on each call, so this check is what advances the trigger
        // timer. More than three ShootRoutine starts (the fourth) within rampingStage switch
        // ramping on.
        if (ShotTimer() <= rampingStage)
        {
            if (shotsInaRowForRamping > 3)
                useRamping = true;
        }
        else
        {
            shotsInaRowForRamping = 0;
            useRamping = false;
        }

        if (useRamping)
            Ramping();
    }

    /// <summary>
    /// Counts frame time until it passes the shoot delay, then fires; ShootRoutine resets
    /// timeSinceLastShot. At FireRate 10 that is a shot about every 0.1 s.
    /// </summary>
    public void Ramping()
    {
        if (timeSinceLastShot <= CalculateShootDelay())
        {
            timeSinceLastShot += Time.deltaTime;
            return;
        }

        if (!CanShoot())
            return;

        StartCoroutine(ShootRoutine());
    }

    /// <summary>
    /// Has a side effect: each call adds this frame's delta before returning the total.
    /// </summary>
    public float ShotTimer()
    {
        timeSinceLastTriggerPull += Time.deltaTime;
        return timeSinceLastTriggerPull;
    }

    /// <summary>
    /// Assigns an owner only once, from the root Player of the first interactor selecting the main
    /// grab, so at least one must be selecting.
    /// </summary>
    public void ChangeOwner()
    {
        if (_owner != null)
            return;

        if (Utils.IsOnline && !IsOwner)
            return;

        _owner = _interactable.interactorsSelecting[0].transform.root.GetComponent<Player>();
    }

    public void Reload()
    {
        _loader.Fill();
    }

    public void UpdatePlugLayer()
    {
        if (_barrelPlug == null)
            return;

        // The plug is hidden by default and shown only online with rendering on and the networked
        // plug flag set.
        _barrelPlug.layer = _layerInvisible;
        if (Utils.IsOnline && networkRenderEnabled.Value)
            _barrelPlug.layer = networkPlugEnabled.Value ? _layerVisible : _layerInvisible;
    }

    public void ParentToHand(SelectEnterEventArgs args)
    {
        transform.SetParent(args.interactorObject.transform);
    }

    public void Unparent(SelectExitEventArgs args)
    {
        transform.SetParent(null);
    }

    /// <summary>
    /// Only the interactor currently selecting the main grab fires. While ramping is active, a pull
    /// only resets the trigger timer and Ramping does the firing; _shooting blocks a new routine
    /// until the fire delay ends.
    /// </summary>
    public void Shoot(ActivateEventArgs args)
    {
        if (!CanShoot())
            return;

        if (args.interactor != Interactable.selectingInteractor)
            return;

        if (!useRamping && !_shooting)
            StartCoroutine(ShootRoutine());

        timeSinceLastTriggerPull = 0;
    }

    public void PlayBoltAnimation()
    {
        // A bolt animation still in progress (normalized time below 1) is not restarted.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName(_boltAnimationStateName))
        {
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                return;
        }

        animator.SetTrigger("BoltAction");
    }

    /// <summary>
    /// A shot needs an owner with input active (or no owner), ammo in the loader, a barrel that
    /// allows firing, and the plug out.
    /// </summary>
    public bool CanShoot()
    {
        if (_owner != null && !_owner.InputActive)
            return false;

        return _loader.CanShoot() && _barrel.CanShoot && canShoot;
    }

    public void HoldMarker(SelectEnterEventArgs args)
    {
        // Only hand interactors reset the inner transform's rotation; other interactors leave it
        // unchanged.
        if (!args.interactorObject.transform.gameObject.TryGetComponent(out HandController _))
            return;
        _transform.transform.localRotation = Quaternion.identity;
    }

    public void ReleaseMarker(SelectExitEventArgs args)
    {
        if (!args.interactorObject.transform.gameObject.TryGetComponent(out HandController _))
            return;
        _transform.transform.localRotation = Quaternion.identity;
        _rigidbody.isKinematic = false;
    }

    public void PlayAudio()
    {
        _barrel.PlayAudio();
    }

    public void OnSelectEnetered()
    {
        SelectEntered?.Invoke();
    }

    public void ResetState(SelectEnterEventArgs args = null)
    {
        // Called without args it always resets; with args, only interactors on the "Hands" layer
        // reset interaction and visuals.
        if (args != null)
        {
            if (args.interactorObject.transform.gameObject.layer != LayerMask.NameToLayer("Hands"))
                return;
        }

        UpdateInteractionState(true);
        UpdateVisualsState(true);
    }

    public void StartManualInteraction(XRBaseInteractor interactor)
    {
        // Moving the marker to the interactor first makes the grab start at the hand's position.
        transform.position = interactor.transform.position;
        interactor.StartManualInteraction(_interactable);
    }

    private Paintball InstantiatePaintball(Vector3 shootPosition, Vector3 shootForward, float muzzleEnergy, Vector3 spread, bool localPlayerBall)
    {
        Paintball ball = Instantiate(_paintballTemplate, shootPosition, Quaternion.identity);
        // Spread is added to the scaled forward: forward (0,0,1), energy 500, spread (2,-1,0) give
        // a force of (2,-1,500).
        Vector3 force = shootForward * muzzleEnergy + spread;

        ball.Rigidbody.AddForce(force);
        ball.BeingShot(true);
        ball.Init(localPlayerBall, _owner);
        // Stops the new ball from hitting the marker's own barrel collider at spawn.
        Physics.IgnoreCollision(_barrelCollider, ball.Collider);

        // Only locally fired balls record their start position; replayed ones skip it.
        if (localPlayerBall)
            ball.InitShootPos(shootPosition);

        return ball;
    }

    public void ChangePlugState(bool state)
    {
        string stateString = state ? "enabled" : "disabled";
        Logger.Log($"{_logStart} Player's {OwnerClientId} marker plug is {stateString}");

        // Plug in means no firing; the barrel is told too so its own CanShoot matches.
        canShoot = !state;
        _barrel.UpdateCanShootState(canShoot);

        if (IsOwner)
            networkPlugEnabled.Value = state;
    }

    [ServerRpc]
    private void NetworkShootHappenedServerRpc(Vector3 barrelPosition, Vector3 barrelForward, float muzzleEnergy, Vector3 spread)
    {
        // Ignores calls that arrive while networking is not running.
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        networkShootCount.Value++;
        networkBarrelPosition.Value = barrelPosition;
        networkBarrelForward.Value = barrelForward;
        networkMuzzleEnergy.Value = muzzleEnergy;
        networkSpread.Value = spread;
    }

    private IEnumerator ShootRoutine()
    {
        _shooting = true;

        // The double-shot perk fires two balls one frame apart, each checking the loader again, so
        // an empty loader can cut it to one.
        int ballsPerShot = _doubleShotActive ? 2 : 1;

        // Counts routine starts, not balls, so a double shot adds one to the streak.
        shotsInaRowForRamping++;
        for (int i = 0; i < ballsPerShot; i++)
        {
            if (_loader.CanShoot())
            {
                Vector3 spreadPower = Vector3.zero;
                float spreadFactor = CalculateSpreadFactor();
                spreadPower.x += UnityEngine.Random.Range(-spreadFactor, spreadFactor);
                spreadPower.y += UnityEngine.Random.Range(-spreadFactor, spreadFactor);
                spreadPower.z += UnityEngine.Random.Range(-spreadFactor, spreadFactor);

                float muzzleEnergy = _stats.CalculateMuzzleEnergy();

                // Sends the same spread and energy used locally, so remote replays follow the same
                // path.
                if (Utils.IsOnline)
                    NetworkShootHappenedServerRpc(_barrel.Muzzle.position, _barrel.Muzzle.forward, muzzleEnergy, spreadPower);

                InstantiatePaintball(_barrel.Muzzle.position, _barrel.Muzzle.forward, muzzleEnergy, spreadPower, true);

                _barrel.Particles.Play();
                PlayBoltAnimation();
                PlayAudio();
                ShotHappened?.Invoke();
                // Only local shots raise the shared game event; NetworkShootRoutine does not.
                _shotHappened.Raise(false);

            }
            if (i + 1 < ballsPerShot)
                yield return null;
        }

        timeSinceLastShot = 0;

        // _shooting stays true through this wait, which caps manual fire at the fire rate.
        yield return Utils.WaitForSeconds(CalculateShootDelay());

        _shooting = false;
    }

    private float CalculateShootDelay()
    {
        float fireRate = _stats.FireRate;

        if (Utils.IsOnline && _owner != null)
        {
            // A positive fire rate from a private or custom lobby overrides the stats; FireRate 12
            // gives a delay of about 0.083 s.
            if (ClientMasterInteractor.Instance.ConnectedToPrivateOrCustom && _owner.Network.PlayerModeInfo.FireRate > 0)
                fireRate = _owner.Network.PlayerModeInfo.FireRate;
        }

        return 1f / fireRate;
    }

    /// <summary>
    /// Rebuilds a remote shot from the networked values as a non-local ball, with the same effects
    /// and ShotHappened event.
    /// </summary>
    private void NetworkShootRoutine()
    {
        InstantiatePaintball(networkBarrelPosition.Value, networkBarrelForward.Value, networkMuzzleEnergy.Value, networkSpread.Value, false);
        _barrel.Particles.Play();
        PlayBoltAnimation();
        PlayAudio();
        ShotHappened?.Invoke();
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();

        // Clients enable grabbing only for the owner and restore interpolated, non-kinematic
        // physics.
        if (Utils.IsNotServer)
        {
            InitInteractableState(IsOwner);
            _rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
            _rigidbody.isKinematic = false;
        }

        // Only the owning client keeps the grab direction manager and physics box.
        if (IsServer || !IsOwner)
        {
            Destroy(_grabDirectionManager);
            Destroy(_physicsBox.gameObject);
        }
    }

    private void InitInteractableState(bool state)
    {
        if (_interactable == null)
            _interactable = GetComponent<XRGrabInteractable>();

        // Toggles every grab collider, the grab component and the second-hand grab together.
        for (int i = 0; i < _interactable.colliders.Count; i++)
            _interactable.colliders[i].gameObject.SetActive(state);

        _interactable.enabled = state;
        _secondHandGrab.SetActive(state);
    }

    public void UpdateInteractionState(bool state)
    {
        string layerString = state ? "Marker" : "Ignore Hands";
        // Switches only the first grab collider between the "Marker" and "Ignore Hands" layers.
        _interactable.colliders[0].gameObject.layer = LayerMask.NameToLayer(layerString);
    }

    /// <summary>
    /// Sets the local flag used offline and, online, the owner-written network flag; FixedUpdate on
    /// other clients then applies it.
    /// </summary>
    public void UpdateVisualsState(bool state)
    {
        renderEnabled = state;
        if (Utils.IsOnline)
            networkRenderEnabled.Value = state;

        _visuals.SetActive(state);
        _loader.Visuals.SetActive(state);
    }

    public void ChangeDoubleShotState(bool state)
    {
        _doubleShotActive = state;
    }

    public void UpdateAttachEaseTime(bool isMoving)
    {
        moving = isMoving;
    }

    private float CalculateSpreadFactor()
    {
        if (_owner == null)
            return _stats.SpreadCurve.Evaluate(0);

        // Example: velocity 3 with MaxSpeed 6 gives 0.5 plus the prone boost, which eases toward
        // pull speed times its multiplier by fixedDeltaTime times recovery speed.
        pronePullingBoost = Mathf.Lerp(pronePullingBoost, _owner.Data.Mover.pullVelocity.magnitude * _stats.pronePullSpreadMultiplier, Time.fixedDeltaTime * _stats.proneRecoverySpeed);
        _playerSpeedPercent = (_owner.Data.Rb.velocity.magnitude / _owner.Data.Mover.MaxSpeed) + pronePullingBoost;

        if (_interactable != null && _secondInteractable != null)
        {
            // Holding both grab points scales the speed ratio by TwoHandsSpreadMultiplier before
            // the spread curve is read.
            if (_interactable.interactorsSelecting.Count > 0 && _secondInteractable.interactorsSelecting.Count > 0)
                _playerSpeedPercent *= _stats.TwoHandsSpreadMultiplier;
        }

        return _stats.SpreadCurve.Evaluate(_playerSpeedPercent);
    }

    public void UpdateVisualsInfo(VisualsInfo info)
    {
        if (info is MarkerSkinInfo markerVisuals)
        {
            markerVisuals.SMR.sharedMesh = _mesh;
            _visuals = markerVisuals.gameObject;
            _barrelPlug = markerVisuals.BarrelPlug;
            // The animator is disabled with no avatar for one frame and then re-enabled with the
            // skin's avatar.
            animator.avatar = null;
            animator.enabled = false;

            Utils.WaitOneFrame(() =>
            {
                animator.enabled = true;
                animator.avatar = markerVisuals.Avatar;
            });

            LOD lod = _lodGroup.GetLODs()[0];

            // LOD 0 keeps its renderers plus two extra slots: the skin's skinned mesh and the
            // plug's mesh renderer.
            Renderer[] res = new Renderer[lod.renderers.Length + 2];
            for (int i = 0; i < lod.renderers.Length; i++)
                res[i] = lod.renderers[i];

            res[res.Length - 2] = markerVisuals.SMR;
            res[res.Length - 1] = markerVisuals.BarrelPlug.GetComponent<MeshRenderer>();

            lod.renderers = res;
            
            // Only this single LOD level is set, replacing any others the group had.
            _lodGroup.SetLODs(new LOD[] { lod });
            Logger.Log($"{_logStart} Visuals info was updated!", this);
        }
    }
}
