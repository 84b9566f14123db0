/*
 * A client-side singleton that survives scene loads spawns a daily reward when the master server
 * sends ProvideRewardRequest, and it reports the pickup back with RewardPickedUp. CanSpawn
 * requires the playground scene, a registered spawn point and no reward spawned since the last
 * single-mode scene load. If a request arrives before that, _needToSpawn lets RegisterPoint spawn
 * later. If the reward is picked up before the Xsolla login, _needToReward holds the report until
 * MstXsollaLoginHappened fires. Reward is the base type whose OnPickUp event the provider listens
 * to.
 */
using MasterServerToolkit.Networking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public abstract class Reward : MonoBehaviour
{
    public UnityEvent OnPickUp;
}


public class RewardsProvider : MonoBehaviour
{
    [SerializeField] private Reward _dailyRewardTemplate;
    [Scene]
    [SerializeField] private string _playground;
    [SerializeField] private MstUserXsolla _mstUserXsolla;

    private const string _logStart = "[RewardsProvider]";
    private bool _spawned;
    private bool _needToSpawn;
    private bool _needToReward;
    private Transform _spawnPoint;
    private IPacketHandler _provideRewardMsgHandler;
    private bool _onPlayground;

    public static RewardsProvider Instance { get; private set; }

    public static bool Exists =>
        Instance != null;


    private void Awake()
    {
        if (Instance != null)
        {
            // A duplicate provider destroys itself, so only the first instance and its
            // subscriptions remain.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        _mstUserXsolla.MstXsollaLoginHappened += OnMstLoginHappened;
        _provideRewardMsgHandler = MasterServerToolkit.MasterServer.Mst.Connection.RegisterMessageHandler((ushort)Opcodes.ProvideRewardRequest, HandleProvideRewardRequest);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        if (_mstUserXsolla != null)
        {
            _mstUserXsolla.MstXsollaLoginHappened -= OnMstLoginHappened;
        }

        if (_provideRewardMsgHandler != null)
        {
            MasterServerToolkit.MasterServer.Mst.Connection.RemoveMessageHandler(_provideRewardMsgHandler);
        }

        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode lsm)
    {
        _onPlayground = scene.name == _playground;
        // Additive loads leave _spawned as it was, so loading an extra scene does not allow a
        // second reward.
        if (lsm == LoadSceneMode.Single)
        {
            _spawned = false;
        }
    }

    private bool CanSpawn() =>
        _onPlayground && _spawnPoint != null && !_spawned;

    private void HandleProvideRewardRequest(IIncomingMessage msg)
    {
        Logger.Log($"{_logStart} [HandleProvideRewardRequest]");
        if (!CanSpawn())
        {
            // If a reward is already spawned this stays false and the request is dropped;
            // otherwise the spawn waits for RegisterPoint.
            _needToSpawn = !_spawned;
            Logger.Log($"{_logStart} Can't spawn; Spawned: {_spawned}; NeedToSpawn: {_needToSpawn}");
            return;
        }

        Spawn();
    }

    private void Spawn()
    {
        Logger.Log($"{_logStart} [Spawn]");
        _needToSpawn = false;
        _spawned = true;
        Reward reward = Instantiate(_dailyRewardTemplate, _spawnPoint.transform.position, Quaternion.identity);
        // The lambda captures this instance, so the pickup handler gets the reward that raised the
        // event.
        reward.OnPickUp.AddListener(() => OnRewardPickedUp(reward));
    }

    private void OnRewardPickedUp(Reward reward)
    {
        Logger.Log($"{_logStart} [OnRewardPickedUp]");
        if (!_mstUserXsolla.LoggedIn)
        {
            Logger.Log($"{_logStart} Not loggedIn; NeedToReward = true");
            // The report is retried from OnMstLoginHappened once login completes.
            _needToReward = true;
            return;
        }
        
        _needToReward = false;
        MasterServerToolkit.MasterServer.Mst.Connection.SendMessage((ushort)Opcodes.RewardPickedUp);
    }

    public void RegisterPoint(Transform spawnPoint)
    {
        Logger.Log($"{_logStart} [RegisterPoint]");
        _spawnPoint = spawnPoint;
        // A request that arrived before any spawn point existed is served here.
        if (_needToSpawn)
        {
            Spawn();
        }
    }

    private void OnMstLoginHappened()
    {
        Logger.Log($"{_logStart} [OnMstLoginHappened]");
        if (_needToReward)
        {
            // OnRewardPickedUp never reads its argument, so null is passed.
            OnRewardPickedUp(null);
        }
    }
}
