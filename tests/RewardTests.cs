/*
 * Tests for the daily reward flow between a master server and a client. The constructor registers
 * user "ann" in XsollaBackend and builds the master-side reward parts and the client services on
 * objects kept across scene loads. It connects the client to port 5000 and gives the client reward
 * provider a template carrying a DailyReward. Playground loads the scene and adds a spawn point at
 * Vector3.up. Tests sign in through Auth, then check the spawned rewards, the virtual currency
 * balance and the user's backend attributes.
 */
using System;
using MasterServerToolkit.MasterServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xsolla.Core;
using Xunit;

public class RewardTests : EngineTest
{
    private readonly string _userId;
    private readonly Auth _auth;
    private readonly MstUserXsolla _user;

    public RewardTests()
    {
        // The returned id is what GetAttribute and SetAttribute take later to read or set the
        // user's reward state.
        _userId = XsollaBackend.AddUser("ann", "secret", "Ann");
        _auth = Make<Auth>();
        ServerBehaviour server = Kept<ServerBehaviour>();
        server.StartServer(5000);
        MstXsolla mstXsolla = Kept<MstXsolla>().Set("_server", server);
        // Created inactive so every field is set before the component wakes; the chain's last step
        // activates it. "coins" is the item the daily reward grants.
        Kept<RewardsProviderMaster>(false).Set("_server", server).Set("_mstXsolla", mstXsolla)
            .Set("_serverXsolla", Kept<XsollaServer>()).Set("_dailyRewardSKU", "coins").gameObject.SetActive(true);
        Kept<ClientToMasterConnector>().StartConnection("127.0.0.1", 5000, 5);
        _user = Kept<MstUserXsolla>();
        // The DailyReward template is handed over through its Reward component, which is the type
        // the provider's field holds.
        GameObject reward = GameObject.CreateTemplate("Reward");
        reward.AddComponent<DailyReward>();
        Kept<RewardsProvider>(false).Set("_dailyRewardTemplate", reward.GetComponent<Reward>()).Set("_playground", "Playground")
            .Set("_mstUserXsolla", _user).gameObject.SetActive(true);
        EngineLoop.Step();
    }

    /// <summary>The master's parts and the client's services, which live across scene loads.</summary>
    private static T Kept<T>(bool active = true) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(active);
        // DontDestroyOnLoad keeps these objects alive through the LoadScene call in Playground.
        UnityEngine.Object.DontDestroyOnLoad(go);
        return go.AddComponent<T>();
    }

    private static void Playground()
    {
        SceneManager.LoadScene("Playground");
        // The spawn point is made after the scene load, so it exists in the loaded Playground
        // scene.
        Make<RewardSpawnPoint>().transform.position = Vector3.up;
    }

    private static DailyReward[] Rewards => UnityEngine.Object.FindObjectsOfType<DailyReward>();

    private int Balance
    {
        get
        {
            int balance = 0;
            // The balance is only seen if the callback runs before the getter returns; otherwise
            // the result stays 0.
            Xsolla.Inventory.XsollaInventory.GetVirtualCurrencyBalance(b => balance = b.items[0].amount, null);
            return balance;
        }
    }

    [Fact]
    public void FirstLoginSpawnsTheRewardWhosePickupGrantsItOncePerLogin()
    {
        Playground();
        _auth.SignIn("ann", "secret");
        DailyReward reward = Assert.Single(Rewards);
        Assert.Equal(Vector3.up, reward.transform.position);

        // Two selects followed by a direct RewardPickedUp message still leave a balance of 100, so
        // the reward is granted once. The two counters are reset to "0" as well.
        reward.OnSelectEntered(null);
        reward.OnSelectEntered(null);
        Mst.Connection.SendMessage((ushort)Opcodes.RewardPickedUp);

        Assert.Equal(100, Balance);
        Assert.NotNull(XsollaBackend.GetAttribute(_userId, "DailyRewardDate"));
        Assert.Equal("0", XsollaBackend.GetAttribute(_userId, "DislikesUsed"));
        Assert.Equal("0", XsollaBackend.GetAttribute(_userId, "PickupDailySpawnAmount"));
    }

    [Theory]
    [InlineData(1, 1)]
    [InlineData(0, 0)]
    public void RewardComesOnlyADayAfterTheLastOne(int daysAgo, int spawned)
    {
        // The last reward date is stored in the round-trip "o" format. One day ago gives one
        // spawned reward; today gives none.
        XsollaBackend.SetAttribute(_userId, "DailyRewardDate", DateTime.UtcNow.AddDays(-daysAgo).ToString("o"));
        Playground();
        _auth.SignIn("ann", "secret");
        Assert.Equal(spawned, Rewards.Length);
    }

    [Fact]
    public void RequestBeforeThePlaygroundIsServedWhenThePointRegisters()
    {
        // Signing in before the scene exists spawns nothing; the request is served once the spawn
        // point in the loaded scene registers.
        _auth.SignIn("ann", "secret");
        Assert.Empty(Rewards);
        Playground();
        Assert.Single(Rewards);
    }

    [Fact]
    public void PickupBeforeTheMasterLoginIsSentAfterIt()
    {
        Playground();
        _auth.SignIn("ann", "secret");
        // After sign-out the user is no longer logged in, so the pickup is held and only credited,
        // as 100, when the next sign-in completes.
        _auth.SignOut();
        Rewards[0].OnSelectEntered(null);
        Assert.False(_user.LoggedIn);

        _auth.SignIn("ann", "secret");
        Assert.Equal(100, Balance);
    }

    [Fact]
    public void ExpiredServerTokenIsRefreshedAndTheSaveRetried()
    {
        Playground();
        _auth.SignIn("ann", "secret");
        // With the tokens expired before the pickup, the date and the 100 coins still arrive, so
        // the save went through after a token refresh.
        XsollaBackend.ExpireTokens();
        Rewards[0].OnSelectEntered(null);
        Assert.NotNull(XsollaBackend.GetAttribute(_userId, "DailyRewardDate"));
        Assert.Equal(100, Balance);
    }
}
