/*
 * Exercises the paintball marker with its loader, barrel and balls, along with refill pods, fill
 * balls and marker skins, mostly offline but in some tests through a host or client
 * NetworkManager. The constructor builds a ball template and a wall at z 10 for every test. Build
 * creates player A at the origin and a marker, optionally spawns both for one client id, and hands
 * the marker to the player. Pull calls Shoot with that hand and then steps the loop, so each
 * assert sees the frames after a trigger pull. Pod tests skip Build entirely.
 */
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using Xunit;

public class EquipmentTests : EngineTest
{
    private readonly Paintball _template;
    private readonly GameEvent _shotEvent = ScriptableObject.CreateInstance<GameEvent>();
    private readonly Collider _wall;
    private Player _player;
    private Paintball_Marker _marker;

    public EquipmentTests()
    {
        _template = Playground.BuildPaintball();
        _wall = Playground.BuildWall(new Vector3(0f, 0f, 10f));
    }

    /// <summary>
    /// Searched anew on each read; the expiry test relies on a destroyed ball no longer being
    /// found.
    /// </summary>
    private static Paintball[] Balls => Object.FindObjectsOfType<Paintball>();
    private Paintball_Loader Loader => _marker.Loader;

    /// <summary>
    /// With an owner id, player and marker are spawned for that client before the first frame;
    /// without one both stay offline. Afterwards the hand takes the marker and ChangeOwner runs, so
    /// every test that builds starts with the marker held.
    /// </summary>
    private void Build(ulong? owner = null)
    {
        _player = Playground.BuildPlayer("A", Vector3.zero);
        _marker = Playground.BuildMarker(ScriptableObject.CreateInstance<MarkerStats>(), _template, _shotEvent);
        if (owner != null)
        {
            _player.GetComponent<NetworkObject>().SpawnAsPlayerObject(owner.Value);
            _marker.GetComponent<NetworkObject>().SpawnWithOwnership(owner.Value);
        }

        EngineLoop.Step();
        _marker.StartManualInteraction(Playground.Hand(_player));
        _marker.ChangeOwner();
    }

    /// <summary>
    /// The frames stepped after each pull set the spacing of trigger pulls, which the fire-rate and
    /// ramping tests depend on.
    /// </summary>
    private void Pull(int frames = 1)
    {
        _marker.Shoot(new ActivateEventArgs { interactor = Playground.Hand(_player) });
        EngineLoop.Step(frames);
    }

    /// <summary>
    /// Starts a host or a client and adds a ClientMasterInteractor; the returned manager lets tests
    /// connect further client ids.
    /// </summary>
    private static NetworkManager Online(bool host)
    {
        NetworkManager manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        _ = host ? manager.StartHost() : manager.StartClient();
        new GameObject("Master").AddComponent<ClientMasterInteractor>();
        return manager;
    }

    /// <summary>
    /// Delivers the collision straight to the ball, at the other collider's position and with the
    /// given normal, without any physics step.
    /// </summary>
    private static void Hit(Paintball ball, Collider other, Vector3 normal) =>
        ball.gameObject.SendMessage("OnCollisionEnter", new Collision(other, other.transform.position, normal));

    [Fact]
    public void PullFiresABallFromTheMuzzleAndCountsItDown()
    {
        Build();
        int shots = 0, events = 0;
        _marker.ShotHappened += () => shots++;
        _shotEvent.Raised += _ => events++;

        Pull();

        Paintball ball = Assert.Single(Balls);
        // One pull gives one ball moving at 100 along z, drops the loader from 200 to 199, plays
        // the barrel particles and one sound, and raises both shot notifications once.
        Assert.Equal(new Vector3(0f, 0f, 100f), ball.Rigidbody.velocity);
        Assert.Equal("199", Loader.ballsCount.text);
        Assert.True(_marker.GetComponentInChildren<Paintball_Barrel>().Particles.isPlaying);
        Assert.Equal(1, _marker.GetComponentInChildren<Paintball_Barrel>().GetComponent<AudioSource>().OneShots);
        Assert.Equal((1, 1), (shots, events));
        EngineLoop.Step();
        // The ball's mesh is stretched to length 5 only after one more frame.
        Assert.Equal(new Vector3(1f, 1f, 5f), ball.MeshRenderer.transform.localScale);

        // A pull two frames after the shot is ignored, while one five frames after it fires, so
        // shots need a gap of more than 2 and at most 5 frames with default stats.
        Pull(3);
        Assert.Single(Balls);
        Pull();
        Assert.Equal(2, Balls.Length);
    }

    [Fact]
    public void HandParentsTheMarkerAndReleaseDetachesIt()
    {
        Build();
        _marker.ParentToHand(new SelectEnterEventArgs { interactorObject = Playground.Hand(_player) });
        Assert.Same(Playground.Hand(_player).transform, _marker.transform.parent);
        _marker.Unparent(new SelectExitEventArgs { interactorObject = Playground.Hand(_player) });
        Assert.Null(_marker.transform.parent);
    }

    [Fact]
    public void NoShotWithInputOffABlockedBarrelOrAnEmptyLoader()
    {
        Build();
        // Input off, then a barrel touching the wall, each block a shot; one empty check covers
        // both pulls before an empty loader is tried alone.
        _player.InputActive = false;
        Pull();
        _player.InputActive = true;
        GameObject barrel = _marker.GetComponentInChildren<Paintball_Barrel>().gameObject;
        barrel.SendMessage("OnTriggerStay", _wall);
        Pull();
        Assert.Empty(Balls);

        barrel.SendMessage("OnTriggerExit", _wall);
        Loader.CurrentAmount = 0;
        Pull();
        Assert.Empty(Balls);
    }

    [Fact]
    public void RampingFiresOnAtTheFireRateAfterQuickPullsThenStops()
    {
        Build();
        _marker.Set("_rampingMode", true);
        // Five pulls five frames apart start firing on their own: more than five balls exist 15
        // frames later, more keep coming, and firing stops within the next 20 frames.
        for (int i = 0; i < 5; i++)
        {
            Pull(5);
        }

        EngineLoop.Step(15);
        int fired = Balls.Length;
        EngineLoop.Step(15);
        Assert.True(fired > 5 && Balls.Length > fired);
        fired = Balls.Length;
        EngineLoop.Step(20);
        Assert.Equal(fired, Balls.Length);

        for (int i = 0; i < 5; i++)
        {
            Pull(5);
        }

        // Plugging the barrel during a ramp yields no new balls over the next 10 frames.
        _marker.ChangePlugState(true);
        fired = Balls.Length;
        EngineLoop.Step(10);
        Assert.Equal(fired, Balls.Length);
    }

    [Fact]
    public void DoubleShotFiresTwoBallsAndReloadFills()
    {
        Build();
        // Double shot spends two balls per pull, and Reload refills the loader to the 200 it
        // starts with.
        _marker.ChangeDoubleShotState(true);
        Pull(2);
        Assert.Equal(2, Balls.Length);
        Assert.Equal("198", Loader.ballsCount.text);

        _marker.Reload();
        Assert.Equal("200", Loader.ballsCount.text);
    }

    [Fact]
    public void BallHittingTheWorldPaintsItAndIsDestroyedAfterItsLifetime()
    {
        Build();
        Pull();
        Paintball ball = Balls[0];

        // Hitting the wall turns the ball to face along the normal, plays its decal, hides and
        // disables it, and adds one child under the wall; the ball is gone within 50 frames.
        Hit(ball, _wall, Vector3.back);

        Assert.Equal(Vector3.back, ball.transform.forward);
        Assert.True(Field<ParticleSystem>(ball, "decal").isPlaying);
        Assert.False(ball.Collider.enabled || ball.MeshRenderer.enabled);
        Assert.Equal(1, _wall.transform.childCount);
        EngineLoop.Step(50);
        Assert.True(ball == null);
    }

    [Fact]
    public void BallExpiresAfterItsMaxLifetimeAndIgnoresOtherBalls()
    {
        Build();
        Pull();
        Paintball ball = Balls[0];
        // Counting the pull's own frame, the ball survives 241 frames and is gone by 261.
        EngineLoop.Step(240);
        Assert.True(ball != null);
        EngineLoop.Step(20);
        Assert.True(ball == null);

        // The first ball has expired, so Balls now holds just these two; a ball-on-ball hit makes
        // physics ignore the pair and keeps the collider on.
        Pull(5);
        Pull();
        Hit(Balls[0], Balls[1].Collider, Vector3.back);
        Assert.True(Physics.GetIgnoreCollision(Balls[0].Collider, Balls[1].Collider));
        Assert.True(Balls[0].Collider.enabled);
    }

    [Fact]
    public void OfflineBallHitsThePlayerOrTellsItsOwnerAndMayBounce()
    {
        Build();
        Player other = Playground.BuildPlayer("B", new Vector3(0f, 0f, 5f));
        int shotsOnOthers = 0;
        _player.PlayerShotHappened += _ => shotsOnOthers++;
        Pull();
        // Offline, A's ball hitting B only raises A's PlayerShotHappened, and B's HitsTaken stays
        // 0.
        Hit(Balls[0], other.GetComponentInChildren<Collider>(), Vector3.back);
        Assert.Equal((1, 0), (shotsOnOthers, other.HitsTaken));

        // A ball made from the template and initialised with B does count a hit on A.
        Paintball foreign = Object.Instantiate(_template);
        foreign.Init(false, other);
        foreign.BeingShot(true);
        Hit(foreign, _player.GetComponentInChildren<Collider>(), Vector3.back);
        Assert.Equal(1, _player.HitsTaken);

        // These five frames give the next pull enough gap from the last shot to fire.
        EngineLoop.Step(5);
        Pull();
        // With bounceChance 100 and bounceDistance 0, the hit on B counts nothing, and the ball
        // moves on at (0, 0, 50), non-kinematic with its collider off.
        Paintball bouncing = Balls.Last().Set("bounceDistance", 0f).Set("bounceChance", 100);
        Hit(bouncing, other.GetComponentInChildren<Collider>(), Vector3.back);
        Assert.Equal((1, 0), (shotsOnOthers, other.HitsTaken));
        Assert.Equal(new Vector3(0f, 0f, 50f), bouncing.Rigidbody.velocity);
        Assert.False(bouncing.Rigidbody.isKinematic || bouncing.Collider.enabled);
    }

    [Fact]
    public void TippedOpenPodSpillsItsFillBallsAndEmptyIsDestroyed()
    {
        Paintball_Pod pod = Playground.BuildPod(Playground.BuildFillBall(), _template);
        EngineLoop.Step();
        pod.LidOpen();
        EngineLoop.Step();
        Assert.True(pod.HaveBalls);

        // Upside down with the lid open, the pod spills four fill balls of 25 within 21 frames,
        // empties, hides its balls model and plays two sounds; it is destroyed within 480 more
        // frames.
        pod.transform.rotation = Quaternion.Euler(180f, 0f, 0f);
        EngineLoop.Step(21);

        Assert.Equal(new[] { 25, 25, 25, 25 }, Object.FindObjectsOfType<FillBall>().Select(b => b.FillAmount));
        Assert.False(pod.HaveBalls || Field<GameObject>(pod, "ballsModel").activeSelf);
        Assert.Equal(2, pod.audioSource.OneShots);
        EngineLoop.Step(480);
        Assert.True(pod == null);
    }

    [Fact]
    public void PodReleasedUnusedIsDestroyedAfterMaxUnuseTime()
    {
        Paintball_Pod pod = Playground.BuildPod(Playground.BuildFillBall(), _template);
        // The pod survives 1600 frames before release; after OnSelectExited, which accepts null
        // here, it is destroyed between 1490 and 1510 frames later.
        EngineLoop.Step(1600);
        pod.OnSelectExited(null);
        EngineLoop.Step(1490);
        Assert.True(pod != null);
        EngineLoop.Step(20);
        Assert.True(pod == null);
    }

    [Fact]
    public void PodFillsMovesLayerAndTakesTheTemplateColour()
    {
        Paintball red = Playground.BuildPaintball();
        red.MeshRenderer.material.color = new Color(1f, 0f, 0f);
        Paintball_Pod pod = Playground.BuildPod(Playground.BuildFillBall(), _template);
        // The template list is replaced by a single entry, so "Red" is found and "Blue" is not.
        pod.GetComponent<PaintballsTemplates>().Set("_datas", new System.Collections.Generic.List<PaintballsTemplates.Data> { new() { Name = "Red", Template = red } });
        Material particles = Field<ParticleSystem>(pod, "particles").GetComponent<ParticleSystemRenderer>().material;

        pod.Fill();
        pod.UpdateLayer(true);
        pod.ChangePaintballsColorClientRpc("Red");

        Assert.Equal(100, pod.CurrentAmount);
        Assert.Equal(LayerMask.NameToLayer("Pod"), Field<GameObject>(pod, "grabVolume").layer);
        Assert.Equal(new Color(1f, 0f, 0f), particles.color);
        // The layer checks differ: true puts the grab volume on Pod, while false puts the pod
        // itself on Interactable; an unknown colour name leaves the particles white.
        pod.UpdateLayer(false);
        pod.ChangePaintballsColorClientRpc("Blue");
        Assert.Equal(LayerMask.NameToLayer("Interactable"), pod.gameObject.layer);
        Assert.Equal(Color.white, particles.color);
    }

    [Fact]
    public void FillBallsLoadThroughTheOpenLidOrAFastLoaderBelowCapacity()
    {
        Build();
        Loader.CurrentAmount = 160;
        FillBall Enter()
        {
            FillBall ball = Object.Instantiate(Playground.BuildFillBall());
            ball.Init(25);
            Loader.gameObject.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
            EngineLoop.Step();
            return ball;
        }

        Assert.True(Enter() != null);
        Loader.LidState();
        Assert.True(Enter() == null);
        Loader.LidState();
        Loader.FastLoader = true;
        Enter();
        Assert.Equal("200", Loader.ballsCount.text);
        Assert.True(Enter() != null);
    }

    [Fact]
    public void PodOverTheLoaderOpensTheLidUntilItLeavesAndTippedLoaderDrains()
    {
        Build();
        Paintball_Pod pod = Playground.BuildPod(Playground.BuildFillBall(), _template);
        pod.UpdateLayer(true);
        Collider volume = Field<GameObject>(pod, "grabVolume").GetComponent<Collider>();

        // The pod's grab volume entering the loader opens the lid, and leaving keeps the lid open
        // until the next frame.
        Loader.gameObject.SendMessage("OnTriggerEnter", volume);
        Assert.True(Loader.animator.GetBool("LidOpen"));
        Loader.gameObject.SendMessage("OnTriggerExit", volume);
        Assert.True(Loader.animator.GetBool("LidOpen"));
        EngineLoop.Step();
        Assert.False(Loader.animator.GetBool("LidOpen"));

        // With the lid opened again and the marker rolled upside down, one frame empties the
        // loader and plays its balls particles.
        Loader.LidState();
        _marker.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        EngineLoop.Step();
        Assert.Equal(0, Loader.CurrentAmount);
        Assert.True(Loader.ballsParticles.isPlaying);
    }

    [Fact]
    public void OnlineOwnerDrainsTheLoaderOnce()
    {
        // As a client owning the marker under id 1, the same tip drains the loader, with exactly
        // two sounds played across reload and drain.
        Online(false);
        Build(1);
        EngineLoop.Step(50);
        _marker.Reload();
        Loader.LidState();
        _marker.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        EngineLoop.Step();
        Assert.Equal(0, Loader.CurrentAmount);
        Assert.Equal(2, Loader.audioSource.OneShots);
    }

    [Fact]
    public void SkinsReplaceTheVisualsAndVisibilityToggles()
    {
        Build();
        var skinObject = new GameObject("Skin");
        skinObject.transform.SetParent(_marker.transform);
        MarkerSkinInfo skin = skinObject.AddComponent<MarkerSkinInfo>();
        skin.SMR = skinObject.AddComponent<SkinnedMeshRenderer>();
        skin.BarrelPlug = new GameObject("SkinPlug");
        MeshRenderer plug = skin.BarrelPlug.AddComponent<MeshRenderer>();

        // Start is sent only after _skin is set; afterwards Visuals is the skin object and LOD 0
        // renders the skin mesh and its plug.
        _marker.GetComponent<EquipmentSkin>().Set("_skin", skin);
        _marker.GetComponent<EquipmentSkin>().SendMessage("Start");
        _marker.UpdateVisualsState(false);

        Assert.Same(skinObject, _marker.Visuals);
        Assert.Equal(new Renderer[] { skin.SMR, plug }, _marker.GetComponent<LODGroup>().GetLODs()[0].renderers);
        Assert.False(skinObject.activeSelf || Loader.Visuals.activeSelf);
        _marker.UpdateVisualsState(true);
        Assert.True(skinObject.activeSelf);
    }

    [Fact]
    public void OnlineOwnerShotIsCountedAndAHitIsRegisteredOnTheServer()
    {
        // Runs as host, with the marker owned by client 0 and client 1's player B at z 5.
        NetworkManager manager = Online(true);
        Build(0);
        _marker.Reload();
        _marker.ChangePlugState(false);
        manager.ConnectClient(1);
        Player other = Playground.BuildPlayer("B", new Vector3(0f, 0f, 5f));
        other.GetComponent<NetworkObject>().SpawnAsPlayerObject(1);

        Pull();
        Hit(Balls[0], other.GetComponentInChildren<Collider>(), Vector3.back);

        // The shot reaches the synced shoot count and barrel position (0, 0, 0.5), and on the
        // server the hit counts on B itself, unlike offline.
        Assert.Equal(1, Field<NetworkVariable<int>>(_marker, "networkShootCount").Value);
        Assert.Equal(new Vector3(0f, 0f, 0.5f), Field<NetworkVariable<Vector3>>(_marker, "networkBarrelPosition").Value);
        Assert.Equal(1, other.HitsTaken);
    }

    [Fact]
    public void OnlineCopyFiresWhatTheOwnerShotAndSpawningSwitchesInteraction()
    {
        // The marker is owned by client 2, and its network variables are preset to one shot from
        // barrel (0, 1, 0) facing along z. One frame later a single ball sits at (0, 1, 0.02),
        // interaction is switched off and no MarkerBox remains.
        Online(false).ConnectClient(2);
        Build(2);
        _marker.Set("networkShootCount", new NetworkVariable<int>(1))
            .Set("networkBarrelPosition", new NetworkVariable<Vector3>(Vector3.up))
            .Set("networkBarrelForward", new NetworkVariable<Vector3>(Vector3.forward))
            .Set("networkMuzzleEnergy", new NetworkVariable<float>(50f));

        EngineLoop.Step();

        Assert.Equal(new Vector3(0f, 1f, 0.02f), Assert.Single(Balls).transform.position);
        Assert.False(_marker.Interactable.enabled || _marker.Interactable.colliders[0].gameObject.activeSelf);
        Assert.Null(_marker.GetComponentInChildren<MarkerBox>());
    }

    [Fact]
    public void OnlinePodFollowsOwnershipAndIsRemovedThroughItsPlayer()
    {
        Online(false);
        Playground.BuildPlayer("A", Vector3.zero).GetComponent<NetworkObject>().SpawnAsPlayerObject(1);
        Paintball_Pod pod = Playground.BuildPod(Playground.BuildFillBall(), _template);
        pod.GetComponent<NetworkObject>().Spawn();
        ParticleSystem particles = Field<ParticleSystem>(pod, "particles");
        // The pod's particles stay inactive after a plain spawn and turn on once ownership moves
        // to client 1; tipped, the pod is gone within 510 frames.
        Assert.False(particles.gameObject.activeSelf);

        pod.GetComponent<NetworkObject>().ChangeOwnership(1);
        Assert.True(particles.gameObject.activeSelf);
        EngineLoop.Step();
        pod.LidOpen();
        pod.transform.rotation = Quaternion.Euler(180f, 0f, 0f);
        EngineLoop.Step(510);
        Assert.True(pod == null);
    }
}
