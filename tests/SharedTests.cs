/*
 * Tests for shared helpers. Serve runs a local HTTP server that answers requests with queued
 * status and body pairs, in order, so the web requester tests can check how responses and errors
 * are parsed and typed. The remaining tests cover room mode info, the int resource's change event,
 * a rest area's team, vignette scaling against a stat, and a visual effect's play rate.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.VFX;
using Xunit;

public class SharedTests : EngineTest
{
    private class Payload
    {
        public string Value = null;
    }

    private static string Serve(params (int status, string body)[] answers)
    {
        // Port 0 makes the OS choose a free port; the probe is stopped so HttpListener can take
        // that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The background task answers one request per pair, in arrival order, then stops the
        // listener, so a test must send exactly as many requests as it queued.
        Task.Run(() =>
        {
            foreach ((int status, string body) in answers)
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
            listener.Stop();
        });
        return $"http://127.0.0.1:{port}/";
    }

    [Fact]
    public void PostRequestParsesDataOnSuccessAndTheErrorOnFailure()
    {
        string url = Serve((200, "{\"Value\":\"paint\"}"), (401, "{\"code\":52,\"title\":\"expired\"}"));
        UWRResponse<Payload> ok = null, failed = null;

        // The first request gets the 200 payload, the second the 401 with code 52. The asserts
        // read both results right after the calls, so the callbacks must already have run.
        UnityWebRequester.PostRequest<Payload>(url, new { a = 1 }, new List<Xsolla.Core.WebRequestHeader>(), r => ok = r);
        UnityWebRequester.PostRequest<Payload>(url, new { a = 1 }, null, null, r => failed = r);

        Assert.Equal("paint", ok.Data.Value);
        Assert.True(ok.IsSuccessful);
        Assert.Equal(401, failed.StatusCode);
        Assert.Equal(UWRErrorType.TokenExpired, failed.ErrorType);
        Assert.Equal("expired", failed.Error.Title);
    }

    [Fact]
    public void UnparsableBodiesGiveParseFailedOrUnknown()
    {
        // "not json" under 200 fails as data and gives ParseFailed; "oops" under 400 cannot be
        // read as an error and gives Unknown.
        string url = Serve((200, "not json"), (400, "oops"));
        UWRResponse<Payload> badData = null, badError = null;

        UnityWebRequester.PostRequest<Payload>(url, null, null, null, r => badData = r);
        UnityWebRequester.PostRequest<Payload>(url, null, null, null, r => badError = r);

        Assert.Equal(UWRErrorType.ParseFailed, badData.ErrorType);
        Assert.Equal(UWRErrorType.Unknown, badError.ErrorType);
        Assert.Contains("Couldn't parse response error!", badError.ErrorText);
    }

    [Theory]
    [InlineData(50, 429, UWRErrorType.TooManyRequests)]
    [InlineData(51, 401, UWRErrorType.InvalidToken)]
    [InlineData(99, 400, UWRErrorType.Unknown)]
    [InlineData(52, 503, UWRErrorType.NetworkError)]
    [InlineData(0, 503, UWRErrorType.Unknown)]
    public void ErrorTypeFollowsTheCodeAndStatus(int code, int status, UWRErrorType expected)
    {
        // The type depends on both code and status: code 52 gives NetworkError under 503 but
        // TokenExpired under 401 in the first test, while codes 0 and 99 give Unknown.
        Assert.Equal(expected, new UWRResponse<Payload>(status, "", new UWRError { Code = code }).ErrorType);
    }

    [Fact]
    public void RoomGivesModesFilterAndRanked()
    {
        var room = new RoomInfo("r", new List<GameModeInfo> { new("ModeA"), new("ModeB", true) });

        // Mode names are joined with ';', and ModeB, made with true, is what makes the room
        // ranked.
        Assert.Equal("ModeA;ModeB", room.ModeFilter());
        Assert.True(room.HasRanked());
        Assert.Contains(room.RandomMode(), room.ModesInfo);
        Assert.False(new RoomInfo("s", new GameModeInfo("ModeA")).HasRanked());
        // A null single mode gives a null list rather than a list with one null.
        Assert.Null(new RoomInfo("t", (GameModeInfo)null).ModesInfo);
    }

    [Fact]
    public void ResourceRaisesChangedOnARealChangeOnly()
    {
        var resource = new ResourceInt(ResourceType.Hard, 5);
        var changes = new List<(int, int)>();
        resource.Changed += (previous, now) => changes.Add((previous, now));

        // Setting the current value 5 raises nothing; only the change to 8 is reported, as (5, 8).
        resource.Amount = 5;
        resource.Amount = 8;

        Assert.Equal(new[] { (5, 8) }, changes);
        Assert.Equal(ResourceType.Hard, resource.Type);
    }

    [Fact]
    public void RestAreaKnowsItsTeam()
    {
        RestArea area = Make<RestArea>();
        area.Init(TeamName.Blue);
        Assert.Equal(TeamName.Blue, area.TeamName);
    }

    [Fact]
    public void VignetteScalesWithTheStatAndRejectsBadBounds()
    {
        var scaled = new GameObject("scaled");
        scaled.transform.localScale = new Vector3(2, 2, 2);
        Vignette vignette = scaled.AddComponent<Vignette>().Set("_scaleObject", scaled).Set("_minScaleFactor", 1f).Set("_lerpSpeed", 1f);
        var stat = new Stat(10f);

        // With bounds 0 to 10, a stat at 10 leaves the scale at 2; dropping it to 0 brings the
        // scale to 1, the minimum factor, with no frame step in between.
        vignette.Init(stat, new Vector2(0, 10), 10f);
        Assert.Equal(new Vector3(2, 2, 2), scaled.transform.localScale);
        stat.Value = 0f;
        Assert.Equal(Vector3.one, scaled.transform.localScale);

        // Equal bounds are refused, and the stat refuses a negative value.
        Assert.Throws<ArgumentException>(() => vignette.Init(stat, new Vector2(5, 5), 5f));
        Assert.Throws<ArgumentOutOfRangeException>(() => stat.Value = -1f);
    }

    [Fact]
    public void EffectPlaysAtItsRateFromStart()
    {
        VisualEffect effect = Make<VisualEffect>();
        effect.gameObject.AddComponent<VFXGraphPlayRateChanger>().Set("_playRate", 0.5f).Set("_effect", effect);

        // One step is enough for the 0.5 rate to be applied to the effect.
        EngineLoop.Step();

        Assert.Equal(0.5f, effect.playRate);
    }
}
