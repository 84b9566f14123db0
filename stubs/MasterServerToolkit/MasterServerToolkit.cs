// Stand-in for the Master Server Toolkit (MasterServerToolkit.MasterServer, MasterServerToolkit.Networking), in one
// process: a ServerBehaviour listens on a port; the client's connection reaches it when the address names this machine;
// a message reaches the handler registered for its opcode at once, both ways.
using System.Collections.Generic;
using MasterServerToolkit.Networking;
using UnityEngine;

namespace MasterServerToolkit.Networking
{
    public enum ResponseStatus
    {
        Default,
        Success,
        Failed,
        Unauthorized,
        NotConnected,
        NotHandled
    }

    public delegate void IncommingMessageHandler(IIncomingMessage message);
    public delegate void ResponseCallback(ResponseStatus status, IIncomingMessage response);

    public interface IPacketHandler
    {
        ushort OpCode { get; }
        void Handle(IIncomingMessage message);
    }

    public class PacketHandler : IPacketHandler
    {
        private readonly IncommingMessageHandler _handler;

        public PacketHandler(ushort opCode, IncommingMessageHandler handler)
        {
            OpCode = opCode;
            _handler = handler;
        }

        public ushort OpCode { get; }

        public void Handle(IIncomingMessage message) => _handler(message);
    }

    public interface IIncomingMessage
    {
        ushort OpCode { get; }
        IPeer Peer { get; }
        string AsString();
        void Respond(string data, ResponseStatus status);
    }

    public interface IPeer
    {
        bool IsConnected { get; }
        string XsollaId { get; set; }
        string Nickname { get; set; }
        string LastLogin { get; set; }
        void SendMessage(ushort opCode);
    }

    internal class IncomingMessage : IIncomingMessage
    {
        private readonly string _data;
        private readonly ResponseCallback _callback;

        public IncomingMessage(ushort opCode, Peer peer, string data, ResponseCallback callback)
        {
            OpCode = opCode;
            Peer = peer;
            _data = data;
            _callback = callback;
        }

        public ushort OpCode { get; }
        public IPeer Peer { get; }

        public string AsString() => _data;

        public void Respond(string data, ResponseStatus status) =>
            _callback?.Invoke(status, new IncomingMessage(OpCode, ((Peer)Peer).Remote, data, null));
    }

    /// <summary>One end of a connection, with the handlers of its side.</summary>
    public class Peer : IPeer
    {
        private readonly Dictionary<ushort, IPacketHandler> _handlers;

        internal Peer(Dictionary<ushort, IPacketHandler> handlers) => _handlers = handlers;

        internal Peer Remote { get; set; }
        public bool IsConnected => Remote != null;
        public string XsollaId { get; set; }
        public string Nickname { get; set; }
        public string LastLogin { get; set; }

        public IPacketHandler RegisterMessageHandler(ushort opCode, IncommingMessageHandler handler)
        {
            var packetHandler = new PacketHandler(opCode, handler);
            _handlers[opCode] = packetHandler;
            return packetHandler;
        }

        public void RemoveMessageHandler(IPacketHandler handler)
        {
            if (_handlers.TryGetValue(handler.OpCode, out IPacketHandler current) && current == handler)
            {
                _handlers.Remove(handler.OpCode);
            }
        }

        public void SendMessage(ushort opCode) => SendMessage(opCode, null, null);

        public void SendMessage(ushort opCode, string data, ResponseCallback callback)
        {
            if (Remote == null)
            {
                callback?.Invoke(ResponseStatus.NotConnected, null);
                return;
            }
            if (Remote._handlers.TryGetValue(opCode, out IPacketHandler handler))
            {
                handler.Handle(new IncomingMessage(opCode, Remote, data, callback));
            }
            else
            {
                callback?.Invoke(ResponseStatus.NotHandled, null);
            }
        }

        internal void Close()
        {
            if (Remote != null)
            {
                Remote.Remote = null;
                Remote = null;
            }
        }
    }
}

namespace MasterServerToolkit.MasterServer
{
    public static class Mst
    {
        static Mst() => EngineLoop.Resetting += () => Connection = new Peer(new Dictionary<ushort, IPacketHandler>());

        /// <summary>The client's connection to the master.</summary>
        public static Peer Connection { get; private set; } = new(new Dictionary<ushort, IPacketHandler>());
    }

    public class ServerBehaviour : MonoBehaviour
    {
        internal static readonly Dictionary<int, ServerBehaviour> Listening = new();
        private readonly Dictionary<ushort, IPacketHandler> _handlers = new();

        /// <summary>
        /// Only records this behaviour under the port and replaces any earlier one there; no socket
        /// opens, unlike the toolkit's server, which listens on the network.
        /// </summary>
        public void StartServer(int port) => Listening[port] = this;

        public void RegisterMessageHandler(IPacketHandler handler) => _handlers[handler.OpCode] = handler;

        internal void Accept(Peer client)
        {
            client.Remote = new Peer(_handlers) { Remote = client };
        }

        protected virtual void OnDestroy()
        {
            foreach (KeyValuePair<int, ServerBehaviour> pair in new Dictionary<int, ServerBehaviour>(Listening))
            {
                if (pair.Value == this)
                {
                    Listening.Remove(pair.Key);
                }
            }
        }
    }

    public class ClientToMasterConnector : MonoBehaviour
    {
        [SerializeField] private string _serverIp = "127.0.0.1";
        [SerializeField] private int _serverPort = 5000;

        public Peer Connection => Mst.Connection;
        public int ServerPort => _serverPort;

        public void SetIpAddress(string ip) => _serverIp = ip;

        /// <summary>Connects at once when the address names this machine and a master listens on the port.</summary>
        public void StartConnection(string ip, int port, int attempts)
        {
            bool local = ip == "127.0.0.1" || ip == "localhost";
            if (!Connection.IsConnected && local && ServerBehaviour.Listening.TryGetValue(port, out ServerBehaviour server))
            {
                server.Accept(Connection);
            }
        }

        public void StopConnectionProcess() => Connection.Close();
    }
}
