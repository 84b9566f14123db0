/*
 * A single Auth survives scene loads. SignIn asks XsollaAuth to sign in and, on success, sets
 * LoggedIn and raises LoginFinished, while failures are only logged. SignOut clears the flag and
 * raises LogoutHappened at once.
 */
using UnityEngine;
using UnityEngine.Events;
using Xsolla.Auth;

/// <summary>The player's sign-in through Xsolla, which the login screen calls.</summary>
public class Auth : MonoBehaviour
{
    private const string _logStart = "[Auth]";

    public static Auth Instance { get; private set; }
    public static bool ExistsAndLoggedIn => Instance != null && Instance.LoggedIn;

    public event UnityAction LoginFinished;
    public event UnityAction LogoutHappened;

    public bool LoggedIn { get; private set; }

    private void Awake()
    {
        if (Instance != null)
        {
            // A second copy destroys itself and returns before it can replace Instance.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void SignIn(string username, string password)
    {
        XsollaAuth.SignIn(username, password, () =>
        {
            LoggedIn = true;
            LoginFinished?.Invoke();
        }, error => Logger.LogError($"{_logStart} {error}"));
    }

    public void SignOut()
    {
        XsollaAuth.Logout();
        LoggedIn = false;
        LogoutHappened?.Invoke();
    }
}
