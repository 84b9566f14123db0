// Stand-in for Xsolla's SDK and services (Xsolla.Core, Xsolla.Auth, Xsolla.Inventory): one in-process backend with
// users and their sign-in tokens, user attributes and virtual currency balances. A balance starts at 0 and changes
// only through a reward grant or a test's own call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Xsolla.Core
{
    public enum ErrorType
    {
        Undefined,
        InvalidToken,
        TokenExpired,
        InvalidData,
        UserNotFound
    }

    public class Error
    {
        public Error(ErrorType errorType, string errorMessage)
        {
            ErrorType = errorType;
            this.errorMessage = errorMessage;
        }

        public ErrorType ErrorType { get; }
        public string errorMessage { get; }

        public override string ToString() => $"{ErrorType}: {errorMessage}";
    }

    public static class XsollaToken
    {
        public static string AccessToken { get; internal set; }
    }

    public static class TokenAutoRefresher
    {
        /// <summary>Refreshes the token and calls onRefreshed when the error says it expired or is invalid; else onError.</summary>
        public static void Check(Error error, Action<Error> onError, Action onRefreshed)
        {
            if (error.ErrorType == ErrorType.TokenExpired || error.ErrorType == ErrorType.InvalidToken)
            {
                Auth.XsollaAuth.RefreshToken(onRefreshed, onError);
            }
            else
            {
                onError?.Invoke(error);
            }
        }
    }

    /// <summary>Host side: the backend's users, tokens and balances.</summary>
    public static class XsollaBackend
    {
        internal class User
        {
            public string Id;
            public string Password;
            public string Nickname;
            public readonly Dictionary<string, string> Attributes = new();
            public readonly Dictionary<string, int> Balances = new();
        }

        internal static readonly Dictionary<string, User> Users = new();
        internal static readonly Dictionary<string, (User user, bool expired)> Tokens = new();

        static XsollaBackend() => EngineLoop.Resetting += () =>
        {
            Users.Clear();
            Tokens.Clear();
            XsollaToken.AccessToken = null;
        };

        public static string AddUser(string username, string password, string nickname)
        {
            var user = new User { Id = Guid.NewGuid().ToString(), Password = password, Nickname = nickname };
            Users[username] = user;
            return user.Id;
        }

        public static void SetBalance(string userId, string sku, int amount) => ById(userId).Balances[sku] = amount;

        public static void SetAttribute(string userId, string key, string value) => ById(userId).Attributes[key] = value;

        public static string GetAttribute(string userId, string key) => ById(userId).Attributes.GetValueOrDefault(key);

        public static void ExpireTokens()
        {
            foreach (string token in Tokens.Keys.ToList())
            {
                Tokens[token] = (Tokens[token].user, true);
            }
        }

        internal static User ById(string userId) => Users.Values.FirstOrDefault(u => u.Id == userId);

        internal static string Issue(User user)
        {
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = (user, false);
            return XsollaToken.AccessToken = token;
        }

        internal static User Check(string token, out Error error)
        {
            error = !Tokens.TryGetValue(token ?? "", out var entry) ? new Error(ErrorType.InvalidToken, "Invalid token")
                : entry.expired ? new Error(ErrorType.TokenExpired, "Token expired") : null;
            return error == null ? entry.user : null;
        }
    }
}

namespace Xsolla.Auth
{
    using Xsolla.Core;

    public class UserInfo
    {
        public string id;
        public string nickname;
    }

    public static class XsollaAuth
    {
        /// <summary>
        /// Every call in this stub runs its callback synchronously before returning, whereas the
        /// real SDK sends web requests and calls back later, so tests here can assert right after
        /// SignIn or GrantItem.
        /// </summary>
        public static void SignIn(string username, string password, Action onSuccess, Action<Error> onError)
        {
            if (XsollaBackend.Users.TryGetValue(username, out XsollaBackend.User user) && user.Password == password)
            {
                XsollaBackend.Issue(user);
                onSuccess?.Invoke();
            }
            else
            {
                onError?.Invoke(new Error(ErrorType.InvalidData, "Wrong username or password"));
            }
        }

        public static void Logout() => XsollaToken.AccessToken = null;

        public static void RefreshToken(Action onSuccess, Action<Error> onError)
        {
            if (XsollaBackend.Tokens.TryGetValue(XsollaToken.AccessToken ?? "", out var entry))
            {
                XsollaBackend.Issue(entry.user);
                onSuccess?.Invoke();
            }
            else
            {
                onError?.Invoke(new Error(ErrorType.InvalidToken, "Nothing to refresh"));
            }
        }

        public static void GetUserInfo(string token, Action<UserInfo> onSuccess, Action<Error> onError)
        {
            XsollaBackend.User user = XsollaBackend.Check(token, out Error error);
            if (user == null)
            {
                onError?.Invoke(error);
                return;
            }
            onSuccess?.Invoke(new UserInfo { id = user.Id, nickname = user.Nickname });
        }

        /// <summary>Server side: the attribute's value, or null when the user has none.</summary>
        public static void GetUserAttribute(string userId, string key, bool isPublic, Action<string> onSuccess, Action<Error> onError)
        {
            XsollaBackend.User user = XsollaBackend.ById(userId);
            if (user == null)
            {
                onError?.Invoke(new Error(ErrorType.UserNotFound, userId));
                return;
            }
            onSuccess?.Invoke(user.Attributes.GetValueOrDefault(key));
        }

        public static void UpdateUserAttribute(string key, string value, bool isPublic, string userId, string publisherId,
            string accessToken, Action onSuccess, Action<Error> onError)
        {
            if (XsollaBackend.Check(accessToken, out Error error) == null || XsollaBackend.ById(userId) == null)
            {
                onError?.Invoke(error ?? new Error(ErrorType.UserNotFound, userId));
                return;
            }
            XsollaBackend.ById(userId).Attributes[key] = value;
            onSuccess?.Invoke();
        }
    }
}

namespace Xsolla.Inventory
{
    using Xsolla.Core;

    public class VirtualCurrencyBalance
    {
        public string sku;
        public int amount;
    }

    public class VirtualCurrencyBalances
    {
        public VirtualCurrencyBalance[] items;
    }

    public static class XsollaInventory
    {
        /// <summary>The balances of the signed-in player.</summary>
        public static void GetVirtualCurrencyBalance(Action<VirtualCurrencyBalances> onSuccess, Action<Error> onError)
        {
            XsollaBackend.User user = XsollaBackend.Check(XsollaToken.AccessToken, out Error error);
            if (user == null)
            {
                onError?.Invoke(error);
                return;
            }
            onSuccess?.Invoke(new VirtualCurrencyBalances
            {
                items = user.Balances.Select(b => new VirtualCurrencyBalance { sku = b.Key, amount = b.Value }).ToArray()
            });
        }

        /// <summary>Server side: grants the user an amount of the virtual currency.</summary>
        public static void GrantItem(string userId, string sku, int amount, string comment, Action onSuccess, Action<Error> onError)
        {
            XsollaBackend.User user = XsollaBackend.ById(userId);
            if (user == null)
            {
                onError?.Invoke(new Error(ErrorType.UserNotFound, userId));
                return;
            }
            user.Balances[sku] = user.Balances.GetValueOrDefault(sku) + amount;
            onSuccess?.Invoke();
        }
    }
}
