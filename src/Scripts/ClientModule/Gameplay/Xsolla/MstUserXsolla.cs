/*
 * Sends the Xsolla access token to the master once Auth reports a sign-in, and marks LoggedIn when
 * the master accepts. Start needs Auth.Instance set; it subscribes first, then logs in right away
 * if sign-in already happened.
 */
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using UnityEngine;
using UnityEngine.Events;
using Xsolla.Core;

/// <summary>Logs the player in to the master with the account of the player's Xsolla sign-in.</summary>
public class MstUserXsolla : MonoBehaviour
{
    private const string _logStart = "[MstUserXsolla]";

    public event UnityAction MstXsollaLoginHappened;

    public bool LoggedIn { get; private set; }

    private void Start()
    {
        Auth.Instance.LoginFinished += Login;
        Auth.Instance.LogoutHappened += OnLogoutHappened;

        // Covers a sign-in that finished before this Start, which the event alone would miss.
        if (Auth.ExistsAndLoggedIn)
        {
            Login();
        }
    }

    private void OnDestroy()
    {
        if (Auth.Instance != null)
        {
            Auth.Instance.LoginFinished -= Login;
            Auth.Instance.LogoutHappened -= OnLogoutHappened;
        }
    }

    private void Login()
    {
        Mst.Connection.SendMessage((ushort)Opcodes.XsollaLogin, XsollaToken.AccessToken, (status, response) =>
        {
            if (status != ResponseStatus.Success)
            {
                Logger.LogError($"{_logStart} Master login failed: {status}");
                return;
            }

            LoggedIn = true;
            MstXsollaLoginHappened?.Invoke();
        });
    }

    private void OnLogoutHappened()
    {
        // Only the local flag clears; no message goes to the master.
        LoggedIn = false;
    }
}
