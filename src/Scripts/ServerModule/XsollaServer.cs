/*
 * Passes a user-attribute read and an item grant through to the Xsolla SDK, logging any failure
 * with the class tag before calling an argument-less onError, so callers never receive the Error
 * itself; CheckToken hands the error to the token refresher instead. Instances hold only the
 * serialized publisher id.
 */
using System;
using UnityEngine;
using Xsolla.Auth;
using Xsolla.Core;
using Xsolla.Inventory;

/// <summary>The master's calls to Xsolla's server side.</summary>
public class XsollaServer : MonoBehaviour
{
    [SerializeField] private string _publisherId;

    private const string _logStart = "[XsollaServer]";

    public string PublisherId => _publisherId;

    public static void GetUserAttribute(string userId, string key, bool isPublic, Action<string> onValue, Action onMissing, Action onError)
    {
        XsollaAuth.GetUserAttribute(userId, key, isPublic, value =>
        {
            // A null value means the attribute is unset, so it goes to onMissing rather than
            // onValue; each callback may be null.
            if (value == null)
            {
                onMissing?.Invoke();
            }
            else
            {
                onValue?.Invoke(value);
            }
        }, error =>
        {
            Logger.LogError($"{_logStart} {error}");
            onError?.Invoke();
        });
    }

    public static void GiveReward(string userId, string sku, int amount, string comment, Action onSuccess, Action onError)
    {
        XsollaInventory.GrantItem(userId, sku, amount, comment, onSuccess, error =>
        {
            Logger.LogError($"{_logStart} {error}");
            onError?.Invoke();
        });
    }

    /// <summary>Refreshes the server's token and retries when the error says that it expired; else onError.</summary>
    public static void CheckToken(Error error, Action<Error> onError, Action onRetry)
    {
        TokenAutoRefresher.Check(error, onError, onRetry);
    }
}
