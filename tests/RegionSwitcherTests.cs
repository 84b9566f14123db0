using System.Collections.Generic;
using MasterServerToolkit.MasterServer;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RegionSwitcherTests : EngineTest
{
    private readonly List<TMP_Text> _pointers = new();
    private readonly TMP_Text _view;
    private readonly StatusViewDot _dot;
    private readonly TMP_InputField _communityIp;
    private readonly RegionsInfo _regions = ScriptableObject.CreateInstance<RegionsInfo>();
    private RegionSwitcher _switcher;

    public RegionSwitcherTests()
    {
        // Port 5000 is the port every connection in these tests targets, whether it comes from a
        // region, the community IP or the connector directly.
        Make<ServerBehaviour>().StartServer(5000);
        ClientToMasterConnector connector = Make<ClientToMasterConnector>();
        Make<ClientMasterInteractor>().Set("_connector", connector);
        foreach (string name in new[] { "EU", "US" })
        {
            RegionInfo region = ScriptableObject.CreateInstance<RegionInfo>();
            (region.Name, region.Ip) = (name, name == "EU" ? "127.0.0.1" : "localhost");
            _regions.Regions.Add(region);
            _pointers.Add(Make<TMP_Text>(name));
            // The pointer just added gets x equal to the list count, so EU sits at x=1 and US at
            // x=2; distinct positions let the dot's position show which pointer it was moved to.
            _pointers[^1].transform.position = new Vector3(_pointers.Count, 0f, 0f);
        }

        _view = Make<TMP_Text>();
        _dot = Make<StatusViewDot>().Set("_dot", Make<TMP_Text>());
        _communityIp = Make<TMP_InputField>();
    }

    private void Open()
    {
        var go = new GameObject("Switcher");
        // With the object inactive, Unity defers Awake and OnEnable until activation, so they only
        // run once every Set call below has filled the fields.
        go.SetActive(false);
        // Each Set returns the component, so the chain ends with the switcher itself. The scale
        // multiplier of 2 is the upper bound the first test checks the lit pointer's scale
        // against.
        _switcher = go.AddComponent<RegionSwitcher>().Set("_regions", _regions).Set("_xri", ScriptableObject.CreateInstance<InputActionAsset>())
            .Set("_regionView", _view).Set("_regionPointers", _pointers).Set("_statusView", _dot).Set("_switchDelay", 0.5f)
            .Set("_switchAnimDuration", 0.2f).Set("_switchScaleMultiplier", 2f).Set("_switchCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f))
            .Set("_communityIp", _communityIp);
        go.SetActive(true);
        EngineLoop.Step();
    }

    /// <summary>
    /// Gives null when nothing has been saved under the region key, which lets a test tell "never
    /// saved" apart from any region name.
    /// </summary>
    private static string Saved => DataSerializer.TryLoadValue(GeneralSettings.RegionName, out string name) ? name : null;

    [Fact]
    public void ShowsTheSavedRegionConnectsAfterTheDelayAndCyclesWithWrap()
    {
        // A saved US makes the switcher start on the second region instead of the first.
        DataSerializer.Save(GeneralSettings.RegionName, "US");
        Open();
        Assert.Equal("US", _view.text);
        Assert.Equal(Color.green, _pointers[1].color);
        Assert.InRange(_pointers[1].transform.localScale.x, 1.5f, 2f);
        Assert.Equal(_pointers[1].transform.position, _dot.transform.position);
        // Right after Open the region is shown but not yet connected; connecting waits for the
        // switch delay.
        Assert.False(Mst.Connection.IsConnected);

        // After 30 steps the connection is up and the pointer's scale has settled back to one.
        EngineLoop.Step(30);
        Assert.True(Mst.Connection.IsConnected);
        Assert.Equal(Vector3.one, _pointers[1].transform.localScale);

        // Saving the unknown name "none" first shows that the next region is chosen from the shown
        // one, not from storage: from US (index 1) it wraps to EU (index 0).
        DataSerializer.Save(GeneralSettings.RegionName, "none");
        _switcher.OnActionTriggered();
        // Triggering drops the current connection at once, before the new region's delay runs.
        Assert.False(Mst.Connection.IsConnected);
        Assert.Equal(("EU", Color.green, Color.white), (_view.text, _pointers[0].color, _pointers[1].color));
        EngineLoop.Step(30);
        Assert.True(Mst.Connection.IsConnected);
        // Once the EU connection is made, its name replaces "none" in storage.
        Assert.Equal("EU", Saved);
    }

    [Fact]
    public void AlreadyConnectedOnlyShowsAndTheSameRegionAgainDoesNothing()
    {
        // Only EU is left, so every trigger picks the region already shown.
        _regions.Regions.RemoveAt(1);
        // Connecting before Open makes the switcher only display the region; Saved staying null
        // shows nothing was stored.
        ClientMasterInteractor.Instance.Connector.StartConnection("127.0.0.1", 5000, 5);
        Open();
        EngineLoop.Step(30);
        Assert.Equal("EU", _view.text);
        Assert.Null(Saved);

        // Two triggers in a row still end, after the delay, with EU saved.
        _switcher.OnActionTriggered();
        _switcher.OnActionTriggered();
        EngineLoop.Step(30);
        Assert.Equal("EU", Saved);
        // A trigger for the same region, once it is saved and connected, leaves the connection up.
        _switcher.OnActionTriggered();
        Assert.True(Mst.Connection.IsConnected);
    }

    [Fact]
    public void CommunityIpConnectsThereAFrameLaterWithNoPointerLit()
    {
        Open();
        EngineLoop.Step(30);
        // The existing connection process is stopped, so any connection seen next must come from
        // the submitted address.
        ClientMasterInteractor.Instance.Connector.StopConnectionProcess();

        _communityIp.onSubmit.Invoke("localhost");
        // The submitted address is not connected in the same frame; one step later it is, and the
        // EU pointer stays white.
        Assert.False(Mst.Connection.IsConnected);
        EngineLoop.Step();

        Assert.True(Mst.Connection.IsConnected);
        Assert.Equal(Color.white, _pointers[0].color);
    }

    [Fact]
    public void CommunityIpOverridesAPendingSwitchAndNeedsNoRegionChosen()
    {
        Open();
        // Submitting right after Open overrides the switch to the first region that is still
        // waiting out its delay: the connector ends up aimed at localhost, not EU's 127.0.0.1.
        _communityIp.onSubmit.Invoke("localhost");
        EngineLoop.Step(30);
        Assert.Equal("localhost", Field<string>(ClientMasterInteractor.Instance.Connector, "_serverIp"));

        // The first switcher is destroyed so only the second one reacts to the shared input field.
        Object.Destroy(_switcher.gameObject);
        DataSerializer.Save(GeneralSettings.RegionName, "US");
        Open();
        _communityIp.onSubmit.Invoke("localhost");
        EngineLoop.Step();
        // A community IP connection leaves the saved region untouched.
        Assert.Equal("US", Saved);
    }
}
