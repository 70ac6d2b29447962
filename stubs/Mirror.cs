// Stand-in for Mirror networking, run as a host: the server and its clients share this one process,
// as in Mirror's host mode, so nothing crosses a network. A [Command], [ClientRpc] or [TargetRpc]
// method runs where it is called, and a SyncList or [SyncVar] field is the one copy that all read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }

    public class SyncList<T> : Collection<T> { }

    public class NetworkConnection
    {
        public int connectionId;
        public NetworkIdentity identity;
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }

        /// <summary>Closes the connection: the server is told, then the player's object is destroyed.</summary>
        public void Disconnect()
        {
            if (!NetworkServer.connections.Remove(connectionId)) return;
            NetworkServer.OnDisconnectedEvent?.Invoke(this);
            identity?.gameObject.Destroy();
        }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public uint netId;
        /// <summary>Set on the objects that a scene holds; 0 on prefabs and their instances.</summary>
        public ulong sceneId;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public uint netId => netIdentity.netId;
        public bool isServer => NetworkServer.active && netId != 0;
        public virtual void OnStartLocalPlayer() { }
    }

    public static class NetworkServer
    {
        static uint nextNetId = 1;
        public static bool active;
        public static NetworkConnectionToClient localConnection;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();
        public static Action<NetworkConnectionToClient> OnDisconnectedEvent;

        /// <summary>Spawns the scene's own network objects that are not spawned yet; no prefab.</summary>
        public static void SpawnObjects()
        {
            foreach (NetworkIdentity identity in GameObject.all.ToList().Select(o => o.GetComponent<NetworkIdentity>()))
            {
                if (identity && identity.sceneId != 0 && identity.netId == 0) Spawn(identity.gameObject);
            }
        }

        /// <summary>A spawned object gets the next netId and is active on every peer.</summary>
        public static void Spawn(GameObject obj)
        {
            obj.SetActive(true);
            obj.GetComponent<NetworkIdentity>().netId = nextNetId++;
        }

        /// <summary>The client's connection is taken in with its player, and the host's own player
        /// is started as the local player.</summary>
        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            connections[conn.connectionId] = conn;
            Spawn(player);
            conn.identity = player.GetComponent<NetworkIdentity>();
            if (conn == localConnection)
            {
                foreach (NetworkBehaviour behaviour in player.GetComponents<NetworkBehaviour>()) behaviour.OnStartLocalPlayer();
            }
        }

        public static void Shutdown()
        {
            connections.Clear();
            active = false;
            localConnection = null;
            OnDisconnectedEvent = null;
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public string onlineScene;

        public NetworkManager() { singleton = this; }

        public void StartHost()
        {
            NetworkServer.active = true;
            NetworkServer.localConnection = new NetworkConnectionToClient(0);
            SceneManager.LoadScene(onlineScene);
        }

        public void StopHost()
        {
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values.ToList()) conn.Disconnect();
            NetworkServer.Shutdown();
        }

        /// <summary>The only client in this process is the host's own.</summary>
        public void StopClient() => NetworkServer.localConnection?.Disconnect();
    }
}
