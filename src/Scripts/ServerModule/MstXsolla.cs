/*
 * Handles the XsollaLogin message on the master. It checks the sent token with XsollaAuth, then
 * either fills in the peer's Xsolla id, nickname and login time, or refuses. Start must register
 * the handler before any client sends.
 */
using System;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Networking;
using UnityEngine;
using UnityEngine.Events;
using Xsolla.Auth;

/// <summary>The master's side of the Xsolla login: checks the player's token and tells who the peer is.</summary>
public class MstXsolla : MonoBehaviour
{
    [SerializeField] private ServerBehaviour _server;

    private const string _logStart = "[MstXsolla]";

    public event UnityAction<IPeer> PeerLoginHappened;

    private void Start()
    {
        _server.RegisterMessageHandler(new PacketHandler((ushort)Opcodes.XsollaLogin, OnLogin));
    }

    private void OnLogin(IIncomingMessage msg)
    {
        XsollaAuth.GetUserInfo(msg.AsString(), info =>
        {
            msg.Peer.XsollaId = info.id;
            msg.Peer.Nickname = info.nickname;
            // The "o" format writes a round-trip ISO 8601 UTC time.
            msg.Peer.LastLogin = DateTime.UtcNow.ToString("o");
            Logger.Log($"{_logStart} Peer {info.nickname} logged in");
            // The client gets its answer before PeerLoginHappened listeners run.
            msg.Respond(null, ResponseStatus.Success);
            PeerLoginHappened?.Invoke(msg.Peer);
        }, error =>
        {
            Logger.LogError($"{_logStart} Login refused: {error}");
            // The client receives the error text with Unauthorized, and the peer's fields are not
            // set.
            msg.Respond(error.ToString(), ResponseStatus.Unauthorized);
        });
    }
}
