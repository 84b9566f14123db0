/*
 * Keeps the ball count of the local player's loader. Local pods nearby open the lid, and fill
 * balls entering it add balls up to capacity. Each ShotHappened from the marker removes one ball.
 * Tipping the loader past the CheckView limit with the lid open drains it through a particle
 * burst, and a server RPC then a client RPC replays the drain on other clients. Non-owner clients
 * copy lid and ball visibility from animator parameters. Init with the marker must run before
 * counting works.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Unity.Netcode;

public class Paintball_Loader : NetworkBehaviour, IShakeable
{
    public bool FastLoader = false;
    private const string _fillBallLayer = "Loader";
    private const string _podLayer = "Pod";

    private int _capacity = 0;
    public int Capacity => _capacity;

    private Paintball_Marker _marker = null;

    public GameObject balls = null;
    public GameObject Visuals = null;
    public ParticleSystem ballsParticles = null;
    public ParticleSystem NetworkBallsParticles = null;
    public Animator animator = null;
    public Rigidbody rb = null;
    public TMP_Text ballsCount = null;
    private bool lidOpen = false;
    private bool ballsActive = false;
    private ParticleSystem requiredBallsParticles = null;

    public AudioSource audioSource = null;
    public ShakeSoundPerformer _shakesoundperf = null;
    public AudioClip[] drain = null;
    public AudioClip[] popOpen = null;

    private int currentAmount = 0;
    public int CurrentAmount {
        get { return currentAmount; }
        set { currentAmount = value; OnCurrentAmountChanged(); }
    }

    private const string _logStart = "[Paintball_Loader]";

    /// <summary>
    /// True offline, or online when this client owns the network object; only such loaders count
    /// balls or react to triggers.
    /// </summary>
    private bool localPlayerLoader => Utils.IsOffline || (Utils.IsOnline && NetworkObject.IsOwner);

    private readonly List<Paintball_Pod> _closePods = new();

    private bool LidOpenValue
    {
        get => lidOpen;
        set
        {
            if (lidOpen == value)
            {
                return;
            }

            lidOpen = value;
        }
    }

    [Range(0, 5)] public float networkSpawnDelay;

    /// <summary>
    /// Remote loaders return here, so their _marker and _capacity keep their defaults.
    /// </summary>
    public void Init(Paintball_Marker marker)
    {
        if (!localPlayerLoader)
        {
            return;
        }

        _marker = marker;
        _capacity = marker.Stats.LoaderCapacity;

        if (Utils.IsOffline)
        {
            requiredBallsParticles = ballsParticles;
        }

        if (Utils.IsNotServer)
        {
            // Removing before adding keeps a repeated Init from subscribing OnShotHappened twice.
            _marker.ShotHappened -= OnShotHappened;
            _marker.ShotHappened += OnShotHappened;

            _shakesoundperf.Init(this, _marker.Interactable);
        }

        ballsCount.gameObject.SetActive(localPlayerLoader);
        OnCurrentAmountChanged();
    }

    public override void OnDestroy()
    {
        if (_marker != null)
        {
            _marker.ShotHappened -= OnShotHappened;
        }

        base.OnDestroy();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!localPlayerLoader)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer(_fillBallLayer))
        {
            OnFillBallEnter(other);
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer(_podLayer))
        {
            OnPodEnter(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!localPlayerLoader)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer(_podLayer))
        {
            OnPodExit(other);
        }
    }

    private void OnFillBallEnter(Collider other)
    {
        if (CurrentAmount < _capacity)
        {
            if (LidOpenValue || FastLoader)
            {
                if (other.gameObject.TryGetComponent(out FillBall ball))
                {
                    // Clamped to capacity, so 190 + 25 with capacity 200 gives 200. At capacity
                    // the ball is left untouched.
                    CurrentAmount = Mathf.Min(CurrentAmount + ball.FillAmount, _capacity);
                }

                // The ball is consumed even if it has no FillBall component.
                Destroy(other.gameObject);
            }
        }
    }

    private void OnPodEnter(Collider other)
    {
        if (FastLoader)
        {
            return;
        }

        if (other.transform.root.TryGetComponent(out Paintball_Pod pod))
        {
            if (!pod.IsLocal)
            {
                return;
            }

            // A List allows duplicates, so a pod with several trigger colliders is added once per
            // enter and removed once per exit.
            _closePods.Add(pod);

            if (!LidOpenValue)
            {
                OpenLid(true);
            }
        }
    }

    private void OnPodExit(Collider other)
    {
        if (FastLoader)
        {
            return;
        }

        if (other.transform.root.TryGetComponent(out Paintball_Pod pod))
        {
            if (!pod.IsLocal)
            {
                return;
            }

            _closePods.Remove(pod);

            if (LidOpenValue)
            {
                // The check waits a frame, so a pod that re-enters in the meantime keeps the lid
                // open.
                Utils.WaitOneFrame(() =>
                {
                    if (LidOpenValue && _closePods.Count == 0) //Если мы вышли с зоны заправки, закрываем люк
                    {
                        CloseLid(true);                       
                    }
                });
            }
        }
    }

    private void OnCurrentAmountChanged()
    {
        if (!localPlayerLoader)
        {
            return;
        }

        // The ball visuals show only above 5; 6 shows them, 5 hides them.
        bool state = CurrentAmount > 5;
        UpdateBallsState(state);

        if (ballsCount.gameObject.activeInHierarchy)
        {
            ballsCount.text = "" + CurrentAmount;
        }
    }

    //100 градусов в этой функции - это условный треугольник, эталон, являющийся границей, после которой происходит
    //контроль пинбола. Теоретически, сюда можно засовывать любую допустимую для неё цифру, 
    //чтобы изменить степень захода люка за горизонталь.
    private bool CheckView()
    {
        // Both vectors have unit length, so len is 1 and the result is the tilt from world up: 0°
        // upright, 90° on its side, 180° upside down.
        Vector3 firstvector = transform.up;
        Vector3 secondvector = Vector3.up;

        float cos = Vector3.Dot(firstvector, secondvector);
        float len = secondvector.magnitude * firstvector.magnitude;

        return Mathf.Acos(cos / len) * Mathf.Rad2Deg > 100f;
    }

    public void OpenLid(bool needFeedback)
    {
        LidOpenValue = true;

        if (needFeedback)
        {
            animator.SetBool("LidOpen", LidOpenValue);
            PopOpenSound();
        }
    }

    public void CloseLid(bool needFeedback)
    {
        LidOpenValue = false;

        if (needFeedback)
        {
            animator.SetBool("LidOpen", LidOpenValue);
        }
    }

    private void FixedUpdate()
    {
        // ParticleRain sets the count to 0, so a drain fires once per refill rather than every
        // physics step.
        if (CurrentAmount > 0)
        {
            if (LidOpenValue)
            {
                if (CheckView())
                {
                    ParticleRain(true);
                    if (Utils.IsOnline && IsOwner)
                    {
                        TriggerParticleRainServerRpc();
                    }
                }
            }
        }

        // Non-owner clients mirror the lid and balls from the animator's LidOpen and BallsActive
        // parameters.
        if (Utils.IsClient && !IsOwner)
        {
            NetworkAnimate();
        }
    }

    private void ParticleRain(bool local)
    {
        // The burst cycles are count / 10 with integer division, so 47 gives 4. Remote replays use
        // _capacity instead of the current count.
        ParticleSystem.EmissionModule emission = requiredBallsParticles.emission;
        ParticleSystem.Burst burst = emission.GetBurst(0);

        if (local)
        {
            burst.cycleCount = CurrentAmount / 10;
        }
        else
        {
            burst.cycleCount = _capacity / 10;
        }
        
        emission.SetBurst(0, burst);

        // Stopping before Play restarts the system, so the burst fires even if particles are still
        // playing.
        requiredBallsParticles.Stop();
        requiredBallsParticles.Play();
        CurrentAmount = 0;
        DrainSound();

        if (local)
        {
            UpdateBallsState(false);
        }
    }

    private void NetworkAnimate()
    {
        LidOpenValue = animator.GetBool("LidOpen");
        ballsActive = animator.GetBool("BallsActive");

        balls.SetActive(ballsActive);
    }

    [ServerRpc]
    private void TriggerParticleRainServerRpc()
    {
        // The server relays the drain only when there are clients. The owner skips the client RPC
        // because it already drained locally.
        if (Utils.HasClients)
        {
            TriggerParticleRainClientRpc();
        }
    }

    [ClientRpc]
    private void TriggerParticleRainClientRpc()
    {
        if (IsOwner)
        {
            return;
        }

        ParticleRain(false);
    }

    public override void OnNetworkSpawn()
    {
        if (!IsServer)
        {
            // Non-server instances choose their particle system after a delay of networkSpawnDelay
            // + 1.
            Utils.WaitAndPerform(networkSpawnDelay + 1, NetworkSpawn, false);
        }
    }

    private void NetworkSpawn()
    {
        // Loaders owned by someone else use NetworkBallsParticles; the local player's loader uses
        // ballsParticles, which offline Init also selects.
        if (OwnerClientId != Utils.LocalPlayerId)
        {
            NetworkBallsParticles.gameObject.SetActive(true);
            ballsParticles.gameObject.SetActive(false);
            requiredBallsParticles = NetworkBallsParticles;
        }
        else
        {
            NetworkBallsParticles.gameObject.SetActive(false);
            ballsParticles.gameObject.SetActive(true);
            requiredBallsParticles = ballsParticles;
        }
    }

    /// <summary>
    /// Online infinite-ammo mode allows shooting regardless of the count. Otherwise at least one
    /// ball is needed.
    /// </summary>
    public bool CanShoot()
    {
        if (Utils.IsOnline && _marker.Owner != null)
        {
            if (_marker.Owner.Network.PlayerModeInfo.InfiniteAmmo)
            {
                return true;
            }
        }

        return CurrentAmount > 0;
    }

    public void Fill()
    {
        Logger.Log($"{_logStart} Balls amount before reload: {CurrentAmount}");
        CurrentAmount = _capacity;

        UpdateBallsState(true);

        Logger.Log($"{_logStart} Balls amount after reload: {CurrentAmount}");
    }

    private void OnShotHappened()
    {
        _shakesoundperf.ShakeBalls();
        // The count stops at 0; a shot at 0 leaves it at 0 but still shakes the balls.
        if (CurrentAmount - 1 < 0)
        {
            CurrentAmount = 0;
        }
        else
        {
            CurrentAmount--;
        }
    }

    /// <summary>
    /// Toggles the lid; the pop sound plays only when it opens.
    /// </summary>
    public void LidState()
    {
        LidOpenValue = !LidOpenValue;
        animator.SetBool("LidOpen", LidOpenValue);
        if (LidOpenValue) {
            PopOpenSound();
        }
    }

    private void PopOpenSound()
    {
        audioSource.clip = popOpen[Random.Range(0, popOpen.Length)];

        // A null entry in the clip array is skipped silently.
        if (audioSource.clip != null)
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }

    private void DrainSound()
    {
        audioSource.clip = drain[Random.Range(0, drain.Length)];

        if (audioSource.clip != null)
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }

    /// <summary>
    /// Writing BallsActive to the animator is what non-owner clients read in NetworkAnimate.
    /// </summary>
    private void UpdateBallsState(bool active)
    {
        ballsActive = active;
        balls.SetActive(active);
        animator.SetBool("BallsActive", ballsActive);
    }
}
