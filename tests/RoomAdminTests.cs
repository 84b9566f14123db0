/*
 * Tests room admin assignment on a started NetworkManager server. The constructor gives the admin
 * a Game whose GameMode holds a UnityEvent wired to the admin's OnCSIAvailable, and records each
 * RoomAdminChanged id in _changes. Open sets the dedicated server's RoomInfo, private or public,
 * and steps one frame.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class RoomAdminTests : EngineTest
{
    private readonly NetworkManager _manager;
    private readonly RoomAdmin _admin;
    private readonly List<ulong> _changes = new();

    public RoomAdminTests()
    {
        _manager = Make<NetworkManager>();
        _manager.StartServer();
        var ready = new UnityEvent();
        _admin = Make<RoomAdmin>();
        // Each announced admin id is appended here, so the list keeps the full order of changes.
        _admin.RoomAdminChanged += _changes.Add;
        ready.AddListener(_admin.OnCSIAvailable);
        _admin.Set("_game", Make<Game>().Set("_dedicatedServer", Make<DedicatedServer>())
            .Set("_gameMode", Make<GameMode>().Set("_clientServerInteractorAvailable", ready)));
    }

    private void Open(bool isPublic)
    {
        // The constructor made one DedicatedServer, so index 0 is that one.
        Object.FindObjectsOfType<DedicatedServer>()[0].RoomInfo = new RoomInfo("room", new GameModeInfo("Mode"), isPublic);
        EngineLoop.Step();
    }

    [Fact]
    public void FirstPlayerOfAPrivateRoomIsAdminAndTheRoleMigratesOnLeaving()
    {
        Open(false);
        _manager.ConnectClient(5);
        _manager.ConnectClient(6);
        Assert.Equal(5ul, _admin.AdminId);

        _manager.DisconnectClient(5);
        Assert.Equal(6ul, _admin.AdminId);
        _admin.ChangeAdminRequest(6, 7);
        // 5 came in as the first player, 6 took over when 5 left, and 7 came from admin 6's
        // request.
        Assert.Equal(new ulong[] { 5, 6, 7 }, _changes);
    }

    [Fact]
    public void RequestFromANonAdminIsRefusedAndTheLastLeavingLeavesNoAdmin()
    {
        Open(false);
        _manager.ConnectClient(5);
        // Client 6 is not the admin, so its request leaves 5 in place.
        _admin.ChangeAdminRequest(6, 7);
        Assert.Equal(5ul, _admin.AdminId);

        _manager.DisconnectClient(5);
        // An admin id of 0 means the room has no admin.
        Assert.Equal(0ul, _admin.AdminId);
    }

    [Fact]
    public void PublicRoomHasNoAdmin()
    {
        Open(true);
        _manager.ConnectClient(5);
        Assert.Equal(0ul, _admin.AdminId);
    }
}
