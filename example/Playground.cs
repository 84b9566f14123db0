/*
 * Builds in code the objects that the playground scene and the equipment prefabs would supply, so
 * a round can run without loading assets. Child and Child<T> make a named child at the parent's
 * origin, optionally on a named layer. The Build methods chain Set calls whose names match each
 * component's serialized fields, such as PlayerData's _rb and _mover. The marker and pod roots
 * stay inactive while their parts are added and wired, and are switched on last. Objects that must
 * meet share references: the same paintball goes to both the marker and the pod, and audio sources
 * are shared with shake performers.
 */
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// What the playground scene and the equipment prefabs hold, built as loading them would:
/// a player with a hand, a marker with its loader and barrel, a paintball, a pod with its fill ball, and a wall.
/// </summary>
public static class Playground
{
    /// <summary>
    /// An expression-bodied property, so each read makes a fresh one-clip array and no two
    /// components get the same array instance; with one clip, a random pick always lands on index
    /// 0.
    /// </summary>
    private static AudioClip[] Clips => new[] { new AudioClip() };

    private static GameObject Child(GameObject parent, string name, string layer = null)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale at identity, so it
        // sits exactly on the parent instead of keeping its own world pose.
        go.transform.SetParent(parent.transform, false);
        if (layer != null)
        {
            go.layer = LayerMask.NameToLayer(layer);
        }

        return go;
    }

    private static T Child<T>(GameObject parent, string name, string layer = null) where T : Component =>
        Child(parent, name, layer).AddComponent<T>();

    public static Player BuildPlayer(string name, Vector3 position)
    {
        var root = new GameObject(name) { tag = "Player" };
        root.transform.position = position;
        root.AddComponent<NetworkObject>();
        PlayerMover mover = root.AddComponent<PlayerMover>();
        // PlayerMover is added first because PlayerData and PlayerMover point at each other: data
        // gets the mover here, and the mover gets data on the next line.
        PlayerData data = root.AddComponent<PlayerData>().Set("_rb", root.AddComponent<Rigidbody>()).Set("_mover", mover);
        mover.Set("_data", data);
        Child<Collider>(root, "Body");
        // The hand sits on the Hands layer and carries both HandController, which finds this
        // root's Player through its parents, and the interactor that Hand returns.
        Child<HandController>(root, "Hand", "Hands").gameObject.AddComponent<XRBaseInteractor>();
        return root.AddComponent<Player>().Set("_data", data).Set("_network", root.AddComponent<PlayerNetwork>());
    }

    /// <summary>
    /// Returns the first interactor under the player; BuildPlayer puts one there, on the hand.
    /// </summary>
    public static XRBaseInteractor Hand(Player player) => player.GetComponentInChildren<XRBaseInteractor>();

    public static Paintball BuildPaintball()
    {
        GameObject root = GameObject.CreateTemplate("Paintball");
        Paintball ball = root.AddComponent<Paintball>();
        // This one Splash particle system serves as both the ordinary splash and the player splash
        // of Decal_Splash.
        ParticleSystem splash = Child<ParticleSystem>(root, "Splash");
        // The Rigidbody is read from the template, not added; AnimationCurve.Linear(0, 1, 1, 1) is
        // flat, so the hit-angle response is 1 at every angle from 0 to 1.
        ball.Set("rb", root.GetComponent<Rigidbody>()).Set("col", root.AddComponent<Collider>())
            .Set("source", root.AddComponent<AudioSource>()).Set("whistle", Clips)
            .Set("_renderer", Child<MeshRenderer>(root, "Renderer")).Set("stretchScale", 0.05f)
            .Set("decal", Child<ParticleSystem>(root, "Decal")).Set("spawnDecalMask", (LayerMask)LayerMask.GetMask("Default"))
            .Set("Splash", splash.gameObject.AddComponent<Decal_Splash>().Set("_splash", splash).Set("_playerSplash", splash))
            .Set("painter", Child<CollisionPainter>(root, "Painter").Set("_paintTemplate", GameObject.CreateTemplate("Paint")))
            .Set("_hitAngleResponceCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f)).Set("hitVelocityAbsorbtion", 0.5f)
            .Set("_collisionLifetime", 1f).Set("_maxLifetime", 5f);
        return ball;
    }

    public static Paintball_Marker BuildMarker(MarkerStats stats, Paintball paintball, GameEvent shotEvent)
    {
        var root = new GameObject("Marker");
        // Kept inactive while parts are added, so the components' Awake and OnEnable do not run
        // until every reference below is set and SetActive(true) is called.
        root.SetActive(false);
        Rigidbody rb = root.AddComponent<Rigidbody>();
        root.AddComponent<NetworkObject>();
        root.AddComponent<LODGroup>();
        root.AddComponent<EquipmentSkin>();
        // The grab volume on the Marker layer is registered in the grab interactable's collider
        // list, so grabbing is detected through it.
        root.AddComponent<XRGrabInteractable>().colliders.Add(Child<Collider>(root, "GrabVolume", "Marker"));

        GameObject loaderObject = Child(root, "Loader");
        GameObject balls = Child(loaderObject, "Balls");
        Child<Collider>(loaderObject, "Trigger").isTrigger = true;
        Paintball_Loader loader = loaderObject.AddComponent<Paintball_Loader>();
        loader.balls = balls;
        loader.Visuals = Child(loaderObject, "LoaderVisuals");
        loader.ballsParticles = Child<ParticleSystem>(loaderObject, "BallsParticles");
        loader.NetworkBallsParticles = Child<ParticleSystem>(loaderObject, "NetworkBallsParticles");
        loader.animator = loaderObject.AddComponent<Animator>();
        // The loader shares the marker root's Rigidbody rather than having its own.
        loader.rb = rb;
        loader.ballsCount = Child<TMP_Text>(loaderObject, "Count");
        loader.audioSource = loaderObject.AddComponent<AudioSource>();
        // The shake performer plays through the same audio source that is assigned to the loader.
        loader._shakesoundperf = Child<ShakeSoundPerformer>(loaderObject, "Shake").Set("_source", loader.audioSource).Set("_clips", Clips);
        loader.drain = Clips;
        loader.popOpen = Clips;

        GameObject barrelObject = Child(root, "Barrel");
        Collider barrelCollider = barrelObject.AddComponent<Collider>();
        barrelCollider.isTrigger = true;
        Transform muzzle = Child(barrelObject, "Muzzle").transform;
        // Half a unit ahead of the barrel along its local z axis; this is the muzzle transform
        // handed to Paintball_Barrel.
        muzzle.localPosition = new Vector3(0f, 0f, 0.5f);
        barrelObject.AddComponent<Paintball_Barrel>().Set("_muzzle", muzzle).Set("_particles", Child<ParticleSystem>(barrelObject, "Particles"))
            .Set("_environment", (LayerMask)LayerMask.GetMask("Default")).Set("_audioSource", barrelObject.AddComponent<AudioSource>()).Set("_clips", Clips);

        Paintball_Marker marker = root.AddComponent<Paintball_Marker>();
        marker.animator = root.AddComponent<Animator>();
        marker.Set("_stats", stats).Set("_paintballTemplate", paintball).Set("_shotHappened", shotEvent).Set("rampingStage", 0.5f)
            .Set("_transform", Child(root, "Rotator")).Set("_visuals", Child(root, "Visuals")).Set("_barrelPlug", Child(root, "Plug"))
            .Set("_secondHandGrab", Child<XRBaseInteractable>(root, "SecondHandGrab").gameObject).Set("_barrelCollider", barrelCollider)
            .Set("_physicsBox", Child<MarkerBox>(root, "PhysicsBox")).Set("_grabDirectionManager", root.AddComponent<MarkerGrabDirectionManager>());
        root.SetActive(true);
        return marker;
    }

    public static FillBall BuildFillBall()
    {
        GameObject root = GameObject.CreateTemplate("FillBall");
        // The fill ball goes on the Loader layer; adding FillBall below also brings the Rigidbody
        // that it requires.
        root.layer = LayerMask.NameToLayer("Loader");
        root.AddComponent<Collider>();
        return root.AddComponent<FillBall>();
    }

    public static Paintball_Pod BuildPod(FillBall fillBall, Paintball paintball)
    {
        var root = new GameObject("Pod");
        root.SetActive(false);
        root.AddComponent<Rigidbody>();
        root.AddComponent<NetworkObject>();
        root.AddComponent<LODGroup>();
        root.AddComponent<PaintballsTemplates>().Set("_reference", paintball);
        ParticleSystem particles = Child<ParticleSystem>(root, "Particles");
        particles.gameObject.AddComponent<ParticleSystemRenderer>();
        AudioSource audio = root.AddComponent<AudioSource>();
        Paintball_Pod pod = root.AddComponent<Paintball_Pod>();
        // capacity is public and set directly; the other numbers go through Set: 4 fill balls
        // spawned with a force of 1, and a maxUnuseTime of 30.
        pod.capacity = 100;
        pod.animator = root.AddComponent<Animator>();
        pod.audioSource = audio;
        pod.drain = Clips;
        pod.popOpen = Clips;
        pod.Set("fillBallTemplate", fillBall).Set("fillBallsAmount", 4).Set("fillBallsForce", 1f).Set("maxUnuseTime", 30f)
            .Set("ballsSpawnPoint", Child(root, "SpawnPoint").transform).Set("visual", Child(root, "Visual"))
            .Set("grabVolume", Child<Collider>(root, "GrabVolume").gameObject).Set("particles", particles)
            .Set("networkParticles", Child<ParticleSystem>(root, "NetworkParticles")).Set("ballsModel", Child(root, "BallsModel"))
            .Set("_interactable", root.AddComponent<XRGrabInteractable>())
            .Set("shakeSoundPerformer", Child<ShakeSoundPerformer>(root, "Shake").Set("_source", audio).Set("_clips", Clips));
        root.SetActive(true);
        return pod;
    }

    public static Collider BuildWall(Vector3 position)
    {
        var wall = new GameObject("Wall");
        wall.transform.position = position;
        Collider collider = wall.AddComponent<Collider>();
        // A slab 10 by 10 across and 1 thick along z; Program places it at z 10 and reads its near
        // face from bounds.min.z.
        collider.size = new Vector3(10f, 10f, 1f);
        return collider;
    }
}
