/*
 * Tracks which connected client is the admin of a private room. Once OnCSIAvailable subscribes to
 * the interactor's connect and disconnect events, the first player to connect becomes admin. When
 * the admin leaves, another connected client is picked at random, or the id falls back to 0 when
 * nobody remains. Public rooms skip all of this. The AdminId setter logs and raises
 * RoomAdminChanged only when the value really changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RoomAdmin : MonoBehaviour
{
    [SerializeField] private Game _game;

    private const string _logStart = "[RoomAdmin]";
    public event UnityAction<ulong> RoomAdminChanged;

    /// <summary>
    /// 0 means no admin is set; OnPlayerConnected only assigns an admin while it is 0.
    /// </summary>
    private ulong _adminId;
    public ulong AdminId
    {
        get => _adminId;
        set
        {
            if (_adminId == value)
            {
                return;
            }

            _adminId = value;
            Logger.Log($"{_logStart} AdminId changed to {_adminId}");
            RoomAdminChanged?.Invoke(_adminId);
        }
    }

    private ClientServerInteractor _csi;


    public void OnCSIAvailable()
    {
        if (_game.DedicatedServer.RoomIsPublic)
        {
            return;
        }

        // Guards against subscribing to the same interactor twice if this is called again.
        if (_csi != null)
        {
            return;
        }
        
        _csi = _game.GameMode.ClientServerInteractor;
        _csi.PlayerConnected += OnPlayerConnected;
        _csi.PlayerDisconnected += OnPlayerDisconnected;
        Logger.Log($"{_logStart} Initialized");
    }
    
    private void OnDestroy()
    {
        if (_csi != null)
        {
            _csi.PlayerConnected -= OnPlayerConnected;
            _csi.PlayerDisconnected -= OnPlayerDisconnected;
        }
    }

    private void OnPlayerConnected(ulong id)
    {
        if (_game.DedicatedServer.RoomIsPublic)
        {
            return;
        }

        if (AdminId != 0)
        {
            return;
        }
        AdminId = id;
    }

    private void OnPlayerDisconnected(ulong id)
    {
        if (_game.DedicatedServer.RoomIsPublic)
        {
            return;
        }
        
        if (AdminId == id)
        {
            Migrate();
        }
    }

    private void Migrate()
    {
        Logger.Log($"{_logStart} [Migrate]");
        List<ulong> list = new List<ulong>(Unity.Netcode.NetworkManager.Singleton.ConnectedClientsIds);
        // Excludes the departing admin so it cannot be picked again.
        list.Remove(AdminId);
        if (list.Count > 0)
        {
            // The int Random.Range excludes its upper bound, so any index from 0 to Count-1 can be
            // chosen.
            AdminId = list[Random.Range(0, list.Count)];
        }
        else
        {
            AdminId = 0;
        }
    }

    public void ChangeAdminRequest(ulong curAdminId, ulong newAdminId)
    {
        // Only the current admin can hand the role over; any other requester is logged and
        // ignored.
        if (AdminId != curAdminId)
        {
            Logger.LogError($"{_logStart} Couldn't update admin 'cause the requester is not current admin!");
            return;
        }

        AdminId = newAdminId;
    }
}
