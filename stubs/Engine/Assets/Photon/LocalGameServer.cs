// Stand-in for the Photon game server (Photon is not available here): rooms held in memory for one
// local player, who connects, joins or creates a room and disconnects; answers are delivered in the
// frame loop to every enabled MonoBehaviourPunCallbacks. Other players are added by the host (there
// is no network here). Everything starts afresh in a new run of the program (Host.Reset).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    internal enum ClientState
    {
        Disconnected,
        ConnectingToMasterServer,
        ConnectedToMasterServer,
        Joining,
        Joined
    }

    public sealed class LocalGameServer
    {
        /// <summary>Photon's error code and message for a room without a free place.</summary>
        private const short GameFull = 32765;

        private sealed class Room
        {
            public byte MaxPlayers;
            public int NextActorNumber = 1;
            public readonly List<Player> Players = new List<Player>();

            public bool IsFull => MaxPlayers > 0 && Players.Count >= MaxPlayers;
        }

        private static LocalGameServer current;

        private readonly object world = Host.World;
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        private Room room;
        private int connection;

        internal readonly Player LocalPlayer = new Player();

        internal ClientState State { get; private set; }

        private LocalGameServer()
        {
        }

        /// <summary>The server of the current run of the program.</summary>
        internal static LocalGameServer Current
        {
            get
            {
                if (current == null || current.world != Host.World)
                {
                    current = new LocalGameServer();
                }
                return current;
            }
        }

        /// <summary>Host side: another player joins the named room (created when missing, with the given limit); null when it is full.</summary>
        public static Player AddRemotePlayer(string roomName, string nickName, Hashtable properties = null, byte maxPlayers = 0)
        {
            LocalGameServer server = Current;
            if (!server.rooms.TryGetValue(roomName, out Room r))
            {
                r = new Room { MaxPlayers = maxPlayers };
                server.rooms[roomName] = r;
            }
            if (r.IsFull)
            {
                return null;
            }
            var player = new Player { NickName = nickName, ActorNumber = r.NextActorNumber++ };
            player.SetCustomProperties(properties ?? new Hashtable());
            r.Players.Add(player);
            if (server.room == r && server.State == ClientState.Joined)
            {
                server.Deliver(t => t.OnPlayerEnteredRoom(player));
            }
            return player;
        }

        /// <summary>Host side: another player leaves its room.</summary>
        public static void RemoveRemotePlayer(Player player)
        {
            LocalGameServer server = Current;
            foreach (KeyValuePair<string, Room> pair in server.rooms.ToList())
            {
                if (pair.Value.Players.Remove(player))
                {
                    if (server.room == pair.Value && server.State == ClientState.Joined)
                    {
                        server.Deliver(t => t.OnPlayerLeftRoom(player));
                    }
                    if (pair.Value.Players.Count == 0)
                    {
                        server.rooms.Remove(pair.Key);
                    }
                }
            }
        }

        internal void AddCallbackTarget(MonoBehaviourPunCallbacks target)
        {
            if (!targets.Contains(target))
            {
                targets.Add(target);
            }
        }

        internal void RemoveCallbackTarget(MonoBehaviourPunCallbacks target)
        {
            targets.Remove(target);
        }

        internal Player[] PlayerList()
        {
            return State == ClientState.Joined ? room.Players.ToArray() : new Player[0];
        }

        internal void Connect()
        {
            State = ClientState.ConnectingToMasterServer;
            Answer(() =>
            {
                State = ClientState.ConnectedToMasterServer;
                Dispatch(t => t.OnConnectedToMaster());
            });
        }

        internal void JoinOrCreate(string roomName, byte maxPlayers)
        {
            State = ClientState.Joining;
            Answer(() =>
            {
                if (!rooms.TryGetValue(roomName, out Room r))
                {
                    r = new Room { MaxPlayers = maxPlayers };
                    rooms[roomName] = r;
                }
                if (r.IsFull)
                {
                    State = ClientState.ConnectedToMasterServer;
                    Dispatch(t => t.OnJoinRoomFailed(GameFull, "Game full"));
                    return;
                }
                LocalPlayer.ActorNumber = r.NextActorNumber++;
                r.Players.Add(LocalPlayer);
                room = r;
                State = ClientState.Joined;
                Dispatch(t => t.OnJoinedRoom());
            });
        }

        internal void Disconnect()
        {
            if (State == ClientState.Disconnected)
            {
                return;
            }
            if (room != null)
            {
                room.Players.Remove(LocalPlayer);
                foreach (string name in rooms.Where(p => p.Value.Players.Count == 0).Select(p => p.Key).ToList())
                {
                    rooms.Remove(name);
                }
                room = null;
                LocalPlayer.ActorNumber = 0;
            }
            State = ClientState.Disconnected;
            connection++;
        }

        /// <summary>The server's answer to a request of the current connection, in the frame loop.</summary>
        private void Answer(Action answer)
        {
            int sent = connection;
            Host.PostToFrameLoop(() =>
            {
                if (sent == connection)
                {
                    answer();
                }
            });
        }

        /// <summary>An event of the current connection (another player), in the frame loop.</summary>
        private void Deliver(Action<MonoBehaviourPunCallbacks> callback)
        {
            Answer(() => Dispatch(callback));
        }

        private void Dispatch(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (MonoBehaviourPunCallbacks target in targets.ToArray())
            {
                if (target != null && target.isActiveAndEnabled)
                {
                    callback(target);
                }
            }
        }
    }
}
