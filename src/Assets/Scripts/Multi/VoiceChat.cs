/*
 * Keeps one persistent Vivox voice-chat object. The first instance survives scene loads, and later
 * duplicates destroy themselves. PlatformNotSupported returns a constant true, so Start logs an
 * error and disposes instead of subscribing to sceneLoaded. On the subscribed path, loading the
 * scene named _initScene runs InitVoice. InitVoice initializes Unity Services, signs in
 * anonymously, then initializes Vivox and logs in, in that order. The device helpers search
 * Vivox's device lists by exact or partial name and set the active input and output devices.
 */
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VoiceChat : MonoBehaviour
{
    public static VoiceChat Instance { get; private set; }
    /// <summary>
    /// Exists needs both this singleton and a Vivox service instance, and LoggedIn additionally
    /// needs the Vivox login to be complete.
    /// </summary>
    public static bool Exists => Instance != null && VivoxService.Instance != null;
    public static bool PlatformNotSupported => true;
    public static bool LoggedIn => Exists && VivoxService.Instance.IsLoggedIn;
    public bool Disposed => _disposed;
    [SerializeField, Scene] private string _initScene;
    private const string _logStart = "[VoiceChat]";
    private bool _initialized = false;
    private bool _disposed = false;

    #region Unity Messages
    private void Awake()
    {
        // A second copy destroys itself and returns before it can overwrite Instance.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if (PlatformNotSupported)
        {
            Logger.LogError($"{_logStart} this platfom is not supported!", this);
            Dispose();
            return;
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnApplicationQuit()
    {
        // Only the registered singleton disposes, so a destroyed duplicate does not log the shared
        // service out.
        if (Instance == this)
        {
            Dispose();
        }
    }
    #endregion

    #region Methods
    private void Dispose()
    {
        // Removing a handler that was never added is a no-op for C# events, so this line also
        // works after the early dispose in Start.
        SceneManager.sceneLoaded -= OnSceneLoaded;

        if (!PlatformNotSupported)
        {
            // LogoutAsync is not awaited, so Dispose returns and sets _disposed before logout
            // finishes.
            VivoxService.Instance?.LogoutAsync();
        }
        _disposed = true;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode lsm)
    {
        // _initialized becomes true only at the end of InitVoice, so this guard takes effect once
        // login has completed.
        if (_initialized)
            return;

        if (scene.name == _initScene)
        {
            InitVoice();
        }
    }

    /// <summary>
    /// Each await finishes before the next step starts, and a step that is already done, such as
    /// initialized services or an existing sign-in, is skipped. Because the method is async void,
    /// its exceptions do not reach any caller.
    /// </summary>
    private async void InitVoice()
    {
        if (UnityServices.State != ServicesInitializationState.Initialized)
        {
            await UnityServices.InitializeAsync();
        }

        if (!AuthenticationService.Instance.IsAuthorized)
        {
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }

        await VivoxService.Instance.InitializeAsync();

        await VivoxService.Instance.LoginAsync();

        _initialized = true;
    }
    #endregion

    #region Audio Devices
    /// <summary>
    /// A null argument leaves that device as it is, and the input device is set before the output
    /// device.
    /// </summary>
    public async Task SetAudioDevices(VivoxInputDevice targetInput = null, VivoxOutputDevice targetOutput = null)
    {
        Logger.Log($"{_logStart} [SetAudioDevices]");

        if (targetInput != null)
        {
            await VivoxService.Instance.SetActiveInputDeviceAsync(targetInput);
        }

        if (targetOutput != null)
        {
            await VivoxService.Instance.SetActiveOutputDeviceAsync(targetOutput);
        }
    }

    /// <summary>
    /// Returns the first available device whose name matches, using exact equality or, when
    /// exactName is false, a case-sensitive substring test. For example, "USB" matches "USB
    /// Headset" only in the substring mode. If nothing matches, it returns false and inputDevice
    /// stays null.
    /// </summary>
    public bool TryFindInputDevice(string name, bool exactName, out VivoxInputDevice inputDevice)
    {
        Logger.Log($"{_logStart} [TryFindInputDevice] " + name);

        inputDevice = null;

        foreach (VivoxInputDevice availInputDevice in VivoxService.Instance.AvailableInputDevices)
        {
            Logger.Log($"{_logStart} Comparing " + name + " and " + availInputDevice.DeviceName);

            bool equals = false;

            if (exactName)
            {
                equals = availInputDevice.DeviceName == name;
            }
            else
            {
                equals = availInputDevice.DeviceName.Contains(name);
            }

            if (equals)
            {
                //Найдено устройство
                Logger.Log($"{_logStart} Device " + name + " found!");

                inputDevice = availInputDevice;

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Works the same way as TryFindInputDevice, but over Vivox's output devices.
    /// </summary>
    public bool TryFindOutputDevice(string name, bool exactName, out VivoxOutputDevice outputDevice)
    {
        Logger.Log($"{_logStart} [TryFindOutputDevice] " + name);

        outputDevice = null;

        foreach (VivoxOutputDevice availOutputDevice in VivoxService.Instance.AvailableOutputDevices)
        {
            Logger.Log($"{_logStart} Comparing " + name + " and " + availOutputDevice.DeviceName);

            bool equals = false;

            if (exactName)
            {
                equals = availOutputDevice.DeviceName == name;
            }
            else
            {
                equals = availOutputDevice.DeviceName.Contains(name);
            }

            if (equals)
            {
                //Найдено устройство
                Logger.Log($"{_logStart} Device " + name + " found!");

                outputDevice = availOutputDevice;

                return true;
            }
        }

        return false;
    }
    #endregion
}
