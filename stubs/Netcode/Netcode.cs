// Stand-in for Unity Netcode for GameObjects (Unity.Netcode) and Unity.Collections: host, server and client run in
// one process; an RPC runs where it is called; a NetworkVariable holds its value, and what the network would copy
// from another machine the host sets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    public class NetworkVariable<T>
    {
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            // Both permissions are ignored, so Value can be set from any side; Netcode refuses a
            // write from a side that lacks write permission.
            Value = value;
        }

        public T Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute
    {
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject { get; internal set; }
    }

    public class NetworkTransport
    {
        /// <summary>All peers share this process: no time passes on the way.</summary>
        public ulong GetCurrentRtt(ulong clientId) => 0;
    }

    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport { get; } = new();
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        public NetworkConfig NetworkConfig { get; } = new();
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        /// <summary>
        /// Readable on a client here; Netcode throws when a client reads ConnectedClients.
        /// </summary>
        public Dictionary<ulong, NetworkClient> ConnectedClients { get; } = new();
        public IReadOnlyList<ulong> ConnectedClientsIds => ConnectedClients.Keys.ToList();
        public NetworkClient LocalClient => ConnectedClients.TryGetValue(LocalClientId, out NetworkClient client) ? client : null;

        private void Awake() => Singleton = this;

        public bool StartHost() => Begin(true, true, 0);
        public bool StartServer() => Begin(true, false, 0);

        /// <summary>A client of a server that isn't in this process: it is given the id 1.</summary>
        public bool StartClient() => Begin(false, true, 1);

        private bool Begin(bool server, bool client, ulong localId)
        {
            IsListening = true;
            IsServer = server;
            IsClient = client;
            LocalClientId = localId;
            if (client)
            {
                ConnectClient(localId);
            }
            return true;
        }

        /// <summary>Host side, stand-in only: a client joins and the connect callback is raised.</summary>
        public void ConnectClient(ulong clientId)
        {
            ConnectedClients[clientId] = new NetworkClient();
            OnClientConnectedCallback?.Invoke(clientId);
        }

        /// <summary>Host side, stand-in only: a client leaves and the disconnect callback is raised.</summary>
        public void DisconnectClient(ulong clientId)
        {
            ConnectedClients.Remove(clientId);
            OnClientDisconnectCallback?.Invoke(clientId);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsOwner => NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening && OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsOwnedByServer => OwnerClientId == 0;

        public void Spawn() => SpawnWithOwnership(0);

        /// <summary>
        /// Spawns without checking that the manager is listening or is the server; Netcode throws
        /// when a client spawns an object.
        /// </summary>
        public void SpawnWithOwnership(ulong clientId)
        {
            OwnerClientId = clientId;
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                behaviour.OnNetworkSpawn();
            }
        }

        public void SpawnAsPlayerObject(ulong clientId)
        {
            NetworkManager.Singleton.ConnectedClients[clientId].PlayerObject = this;
            SpawnWithOwnership(clientId);
        }

        public void ChangeOwnership(ulong clientId)
        {
            bool wasOwner = IsOwner;
            OwnerClientId = clientId;
            foreach (NetworkBehaviour behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                if (wasOwner && !IsOwner)
                {
                    behaviour.OnLostOwnership();
                }
                else if (!wasOwner && IsOwner)
                {
                    behaviour.OnGainedOwnership();
                }
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsListening && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsListening && NetworkManager.IsClient;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsOwnedByServer => NetworkObject != null && NetworkObject.IsOwnedByServer;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnGainedOwnership()
        {
        }

        public virtual void OnLostOwnership()
        {
        }

        public virtual void OnDestroy()
        {
        }
    }
}

namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        /// <summary>
        /// Any string fits in this plain field; the FixedString64Bytes of Unity.Collections holds
        /// at most 61 UTF-8 bytes and has no Value field.
        /// </summary>
        public string Value;
    }
}
