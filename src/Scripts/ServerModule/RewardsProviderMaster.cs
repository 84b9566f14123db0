/*
 * Master-server side of the daily reward. When a peer logs in through Xsolla, it reads the user's
 * DailyRewardDate attribute. If the peer's last login date is at least one day after that date, or
 * GetUserAttribute takes its second callback, the client is asked to spawn the reward. When the
 * client reports RewardPickedUp, the same check runs again before the SKU is granted. On a
 * successful grant, the reward date is set to the login timestamp and two counters are reset to
 * "0". _processingIds ignores repeated login events per Xsolla guid for five seconds, and
 * _rewardClaimLogins blocks a second claim for the same login.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using UnityEngine;
using Xsolla.Auth;
using Xsolla.Core;

public class RewardsProviderMaster : MonoBehaviour
{
    [SerializeField] private ServerBehaviour _server;
    [SerializeField] private MstXsolla _mstXsolla;
    [SerializeField] private XsollaServer _serverXsolla;
    [SerializeField] private string _dailyRewardSKU;
    [SerializeField]
    private int _dailyRewardQuantity = 100;
    
    
    private const string _logStart = "[RewardsProviderMaster]";
    /// <summary>
    /// Used as a concurrent set; the byte value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, byte> _processingIds = new ConcurrentDictionary<Guid, byte>();
    /// <summary>
    /// Maps an Xsolla id to the LastLogin string whose reward claim was accepted.
    /// </summary>
    private readonly Dictionary<string, string> _rewardClaimLogins = new Dictionary<string, string>();
    
    private void Awake()
    {
        _mstXsolla.PeerLoginHappened += OnPeerLoginHappened;
    }

    private void Start()
    {
        PacketHandler rewardPickedUpMsg =
            new PacketHandler((ushort)Opcodes.RewardPickedUp, OnRewardPickedUp);
        _server.RegisterMessageHandler(rewardPickedUpMsg);
    }

    private void OnDestroy()
    {
        _mstXsolla.PeerLoginHappened -= OnPeerLoginHappened;
    }

    private void OnPeerLoginHappened(IPeer peer)
    {
        if (!peer.IsConnected)
        {
            return;
        }
        
        Logger.Log($"{_logStart} [OnPeerLoginHappened]");
        Guid id;
        // If XsollaId is not a Guid, there is no duplicate check and the reward check still runs;
        // id is then Guid.Empty for the delayed removal.
        if (Guid.TryParse(peer.XsollaId, out id))
        {
            // A second login event for the same guid within the window is ignored.
            if (_processingIds.ContainsKey(id))
            {
                Logger.Log($"{_logStart} This guid is already processing!");
                return;
            }

            _processingIds.TryAdd(id, 1);
            Logger.Log($"{_logStart} Guid {id} is added to processing dic.");
        }
        
        CheckDailyRewardRequired(peer, OnDailyRewardRequired);
        // Frees the guid 5000 ms later, whether or not the attribute request has finished.
        Task.Delay((int)TimeSpan.FromSeconds(5).TotalMilliseconds).ContinueWith(_ =>
        {
            _processingIds.TryRemove(id, out byte _);
            Logger.Log($"{_logStart} Guid {id} is removed from processing dic.");
        });
    }

    private void CheckDailyRewardRequired(IPeer peer, Action<IPeer> onRequired)
    {              
        Logger.Log($"{_logStart} [CheckDailyRewardRequired] peer " + peer.XsollaId);
        // Only the UTC calendar day of the login is kept; the time of day is dropped.
        DateTime lastLoginDate = DateTime.Parse(peer.LastLogin).ToUniversalTime().Date;
        
        XsollaServer.GetUserAttribute
        (
            peer.XsollaId, "DailyRewardDate", false,
            date =>
            {
                DateTime todayReferenceDate = DateTime.Parse(date).ToUniversalTime().Date;
                DateTime tomorrowReferenceDate = todayReferenceDate.AddDays(value: 1);
                Logger.Log($"{_logStart} Last login date: {lastLoginDate}; next reward date: {tomorrowReferenceDate}");
                // With a stored reward on day D, the next reward date is D+1: a login on D does
                // not qualify, while a login on D+1 or later does.
                if (lastLoginDate.CompareTo(tomorrowReferenceDate) >= 0)
                {
                    onRequired?.Invoke(peer);
                }
            },
            () =>
            {
                // The second callback also counts as eligible.
                onRequired?.Invoke(peer);
            },
            () =>
            {
                // On error nothing is sent, and the peer gets no reward for this login.
                Logger.Log($"{_logStart} Error occured during [XsollaServer.GetUserAttribute]");
                Logger.Log($"{_logStart} Can't give reward to peer " + peer.XsollaId);
            }
        );
    }

    private void OnDailyRewardRequired(IPeer peer)
    {
        peer.SendMessage((ushort)Opcodes.ProvideRewardRequest);
    }

    private void OnRewardPickedUp(IIncomingMessage msg)
    {
        if (!msg.Peer.IsConnected)
        {
            return;
        }
        
        if (string.IsNullOrEmpty(msg.Peer.XsollaId))
        {
            return;
        }

        string xsollaId = msg.Peer.XsollaId;
        // The same LastLogin string means this login has already claimed, so duplicate pickup
        // messages are rejected.
        if (_rewardClaimLogins.TryGetValue(xsollaId, out string claimedLogin) &&
            claimedLogin == msg.Peer.LastLogin)
        {
            Logger.Log($"{_logStart} Reward for this login of peer {xsollaId} is already claimed.");
            return;
        }

        // Recorded before the asynchronous check, so repeated messages arriving meanwhile are
        // rejected at once.
        _rewardClaimLogins[xsollaId] = msg.Peer.LastLogin;
        // Re-checks eligibility on the server instead of granting straight away on the client's
        // report.
        CheckDailyRewardRequired(msg.Peer, GiveDailyReward);
    }

    private void GiveDailyReward(IPeer peer)
    {
        XsollaServer.GiveReward
        (
            peer.XsollaId, _dailyRewardSKU, amount: _dailyRewardQuantity, comment: "Daily reward",
            () =>
            {
                OnGiveRewardSuccess(peer);
            },
            () =>
            {
                // A failed grant removes the record so the same login can claim again.
                _rewardClaimLogins.Remove(peer.XsollaId);
            }
        );
    }

    private void OnGiveRewardSuccess(IPeer peer)
    {
        // Three independent asynchronous updates; each calls itself again when CheckToken invokes
        // its second callback.
        SaveUserDailyRewardDate(peer);
        ResetPickupDailySpawnAmount(peer);
        ResetDislikesUsedAmount(peer);
    }

    private void SaveUserDailyRewardDate(IPeer peer)
    {
        // Stores the raw LastLogin string, which CheckDailyRewardRequired later parses as the
        // reward date.
        XsollaAuth.UpdateUserAttribute
        (
            "DailyRewardDate",
            peer.LastLogin,
            false, peer.XsollaId, _serverXsolla.PublisherId, accessToken: XsollaToken.AccessToken,

            () =>
            {
                Logger.Log($"{_logStart} Daily reward date for user " + peer.Nickname + " was saved!");
            },
            error =>
            {
                XsollaServer.CheckToken(error, 
                    (onError) => { Logger.Log($"{_logStart} Error occured during {nameof(SaveUserDailyRewardDate)}! {error}"); },
                    ()=> {SaveUserDailyRewardDate(peer);}
                    );
            }
        );
    }

    private void ResetPickupDailySpawnAmount(IPeer peer)
    {
        XsollaAuth.UpdateUserAttribute
        (
            "PickupDailySpawnAmount", "0",
            false, peer.XsollaId, _serverXsolla.PublisherId, accessToken: XsollaToken.AccessToken,

            () =>
            {
                Logger.Log($"{_logStart} PickupDailySpawnAmount for user " + peer.Nickname + " was reset!");
            },
            error =>
            {
                XsollaServer.CheckToken(error, 
                    (onError) => { Logger.Log($"{_logStart} Error occured during {nameof(ResetPickupDailySpawnAmount)}! {error}"); },
                    ()=> {ResetPickupDailySpawnAmount(peer);}
                );
            }
        );
    }

    private void ResetDislikesUsedAmount(IPeer peer)
    {
        XsollaAuth.UpdateUserAttribute
        (
            "DislikesUsed", "0",
            false, peer.XsollaId, _serverXsolla.PublisherId, accessToken: XsollaToken.AccessToken,

            () =>
            {
                Logger.Log($"{_logStart} DislikesUsed amount for user " + peer.Nickname + " was reset!");
            },
            error =>
            {
                XsollaServer.CheckToken(error, 
                    (onError) => { Logger.Log($"{_logStart} Error occured during {nameof(ResetDislikesUsedAmount)}! {error}"); },
                    ()=> {ResetDislikesUsedAmount(peer);}
                );
            }
        );
    }
}
