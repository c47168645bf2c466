// Stand-in for the Godot engine's C# API: high-level multiplayer and the TCP classes. The ENet peer
// is carried over TCP between programs, one JSON line a message; everything that arrives runs in
// the frame loop (SceneTree), never on the socket threads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace Godot
{
    public class MultiplayerApi
    {
        public enum RpcMode { Disabled, AnyPeer, Authority }

        public event Action<long> PeerConnected;
        public event Action<long> PeerDisconnected;
        public event Action ConnectedToServer;
        public event Action ServerDisconnected;

        private MultiplayerPeer peer;
        private int remoteSender;
        internal Node root;

        public MultiplayerPeer MultiplayerPeer
        {
            get => peer;
            set { peer = value; if (peer != null) peer.api = this; }
        }

        public int GetUniqueId() => peer?.GetUniqueId() ?? 1;
        public int GetRemoteSenderId() => remoteSender;

        internal void Poll() => peer?.Poll();

        internal void Raise(string name, long id)
        {
            switch (name)
            {
                case "PeerConnected": PeerConnected?.Invoke(id); break;
                case "PeerDisconnected": PeerDisconnected?.Invoke(id); break;
                case "ConnectedToServer": ConnectedToServer?.Invoke(); break;
                case "ServerDisconnected": ServerDisconnected?.Invoke(); break;
            }
        }

        private static MethodInfo FindRpc(Node node, string method) =>
            node.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == method && m.GetCustomAttribute<RpcAttribute>() != null);

        /// <summary>
        /// Unlike Godot, the attribute's RpcMode, TransferMode and channel are never checked or
        /// used here, so any peer can call an Authority method and every call arrives in order over
        /// TCP.
        /// </summary>
        internal Error Rpc(Node node, long peerId, string method, object[] args)
        {
            var info = FindRpc(node, method);
            if (info == null)
            {
                GD.PrintErr("RPC '" + method + "' is not a method marked [Rpc] on " + node.GetPath());
                return Error.Failed;
            }
            if (peerId == GetUniqueId())
            {
                if (info.GetCustomAttribute<RpcAttribute>().CallLocal) Invoke(node, info, args, GetUniqueId());
                return Error.Ok;
            }
            if (peer == null) return Error.Unconfigured;
            peer.Send((int)peerId, JsonSerializer.Serialize(new { path = node.GetPath(), method, args }));
            return Error.Ok;
        }

        internal void Receive(int from, string line)
        {
            using var message = JsonDocument.Parse(line);
            var node = root.GetNode(message.RootElement.GetProperty("path").GetString());
            var info = FindRpc(node, message.RootElement.GetProperty("method").GetString());
            var parameters = info.GetParameters();
            var args = message.RootElement.GetProperty("args").EnumerateArray()
                .Select((arg, i) => arg.Deserialize(parameters[i].ParameterType)).ToArray();
            Invoke(node, info, args, from);
        }

        private void Invoke(Node node, MethodInfo info, object[] args, int sender)
        {
            remoteSender = sender;
            try
            {
                var parameters = info.GetParameters();
                info.Invoke(node, args.Select((a, i) => a == null || parameters[i].ParameterType.IsInstanceOfType(a) ? a
                    : Convert.ChangeType(a, parameters[i].ParameterType)).ToArray());
            }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            finally { remoteSender = 0; }
        }
    }

    public abstract class MultiplayerPeer
    {
        public enum TransferModeEnum { Unreliable, UnreliableOrdered, Reliable }

        internal MultiplayerApi api;
        public abstract int GetUniqueId();
        public abstract void DisconnectPeer(int peer, bool force = false);
        internal abstract void Send(int peer, string line);
        internal abstract void Poll();
    }

    public class ENetConnection
    {
        public enum CompressionMode { None, RangeCoder, Fastlz, Zlib, Zstd }

        // Accepted and ignored: the stand-in sends plain text.
        public void Compress(CompressionMode mode) { }
    }

    public class ENetMultiplayerPeer : MultiplayerPeer
    {
        private readonly ConcurrentQueue<Action<MultiplayerApi>> inbox = new ConcurrentQueue<Action<MultiplayerApi>>();
        private readonly ConcurrentDictionary<int, TcpClient> connections = new ConcurrentDictionary<int, TcpClient>();
        private TcpListener listener;
        private int uniqueId = 1;
        private int lastId = 1;

        public ENetConnection Host { get; } = new ENetConnection();

        public override int GetUniqueId() => uniqueId;

        /// <summary>
        /// maxClients and the channel and bandwidth arguments are ignored, so any number of clients
        /// is accepted, where Godot's ENet host refuses peers beyond maxClients.
        /// </summary>
        public Error CreateServer(int port, int maxClients = 32, int maxChannels = 0, int inBandwidth = 0, int outBandwidth = 0)
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
            }
            catch (SocketException)
            {
                return Error.CantCreate;
            }
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = listener.AcceptTcpClient(); } catch (SocketException) { return; }
                    // Ids are handed out in order from 2, where Godot gives each client a random
                    // positive id; the id goes out as the connection's first line so the client
                    // learns it.
                    int id = Interlocked.Increment(ref lastId);
                    connections[id] = client;
                    Write(client, id.ToString());
                    inbox.Enqueue(a => a.Raise("PeerConnected", id));
                    Listen(client, id);
                }
            }) { IsBackground = true }.Start();
            return Error.Ok;
        }

        /// <summary>
        /// Returns Ok before trying to connect; a failed connection is only printed, with no
        /// ConnectionFailed event as Godot raises, and GetUniqueId stays 0.
        /// </summary>
        public Error CreateClient(string address, int port, int channelCount = 0, int inBandwidth = 0, int outBandwidth = 0, int localPort = 0)
        {
            uniqueId = 0;
            new Thread(() =>
            {
                var client = new TcpClient();
                try { client.Connect(address, port); }
                catch (SocketException e) { GD.PrintErr("Connection to " + address + ":" + port + " failed: " + e.Message); return; }
                connections[1] = client;
                Listen(client, 1);
            }) { IsBackground = true }.Start();
            return Error.Ok;
        }

        // Reads one connection's lines; on a client the first line is the id the server gave it.
        private void Listen(TcpClient client, int from)
        {
            new Thread(() =>
            {
                var reader = new StreamReader(client.GetStream());
                bool first = uniqueId == 0;
                try
                {
                    for (string read; (read = reader.ReadLine()) != null;)
                    {
                        string line = read;
                        if (first)
                        {
                            uniqueId = int.Parse(line);
                            first = false;
                            inbox.Enqueue(a => { a.Raise("PeerConnected", 1); a.Raise("ConnectedToServer", 0); });
                        }
                        else inbox.Enqueue(a => a.Receive(from, line));
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                if (connections.TryRemove(from, out _))
                    inbox.Enqueue(a => a.Raise(from == 1 ? "ServerDisconnected" : "PeerDisconnected", from));
            }) { IsBackground = true }.Start();
        }

        private static void Write(TcpClient client, string line)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(line + "\n");
            lock (client) client.GetStream().Write(bytes, 0, bytes.Length);
        }

        internal override void Send(int peer, string line)
        {
            if (connections.TryGetValue(peer, out var client)) Write(client, line);
            else GD.PrintErr("RPC to unknown peer " + peer);
        }

        public override void DisconnectPeer(int peer, bool force = false)
        {
            if (connections.TryRemove(peer, out var client))
            {
                client.Close();
                inbox.Enqueue(a => a.Raise("PeerDisconnected", peer));
            }
        }

        public void Close()
        {
            listener?.Stop();
            foreach (var id in connections.Keys) DisconnectPeer(id);
        }

        internal override void Poll()
        {
            while (inbox.TryDequeue(out var action))
            {
                try { action(api); }
                catch (Exception e) { GD.PrintErr(e.ToString()); }
            }
        }
    }

    public class StreamPeerTcp
    {
        private readonly TcpClient client = new TcpClient();

        /// <summary>
        /// Connects synchronously and reports failure at once, where Godot's ConnectToHost returns
        /// right away and its status must be polled; this stub also cannot send or read data.
        /// </summary>
        public Error ConnectToHost(string host, int port)
        {
            try { client.Connect(host, port); }
            catch (SocketException) { return Error.CantConnect; }
            return Error.Ok;
        }
    }

    public class TcpServer
    {
        private TcpListener listener;

        /// <summary>
        /// Only binds the port: there is no IsConnectionAvailable or TakeConnection, so no
        /// connection is ever accepted, unlike Godot's TCPServer.
        /// </summary>
        public Error Listen(ushort port, string bindAddress = "*")
        {
            try
            {
                listener = new TcpListener(bindAddress == "*" ? IPAddress.Any : IPAddress.Parse(bindAddress), port);
                listener.Start();
            }
            catch (SocketException) { return Error.AlreadyInUse; }
            return Error.Ok;
        }
    }
}
