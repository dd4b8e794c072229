// Stand-in for Photon PUN's PhotonNetwork (Photon is not available here): the client of one local
// player against the local game server (LocalGameServer): connect, join or create a room, the player
// list, the local player's nick name and properties, disconnect. Answers arrive in the frame loop.
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static Player LocalPlayer => LocalGameServer.Current.LocalPlayer;

        public static string NickName
        {
            get => LocalPlayer.NickName;
            set => LocalPlayer.NickName = value;
        }

        /// <summary>True from ConnectUsingSettings until Disconnect, as the client counts the connection.</summary>
        public static bool IsConnected => LocalGameServer.Current.State != ClientState.Disconnected;

        /// <summary>The players of the current room in the order of joining; empty outside a room.</summary>
        public static Player[] PlayerList => LocalGameServer.Current.PlayerList();

        public static bool ConnectUsingSettings()
        {
            LocalGameServer server = LocalGameServer.Current;
            if (server.State != ClientState.Disconnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + server.State);
                return false;
            }
            server.Connect();
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            LocalGameServer server = LocalGameServer.Current;
            if (server.State != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError("JoinOrCreateRoom failed. Client is in state " + server.State + " (must be connected to the master server for matchmaking).");
                return false;
            }
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinOrCreateRoom failed. A roomname is required. If you don't know one, how will you join?");
                return false;
            }
            server.JoinOrCreate(roomName, roomOptions?.MaxPlayers ?? 0);
            return true;
        }

        public static void Disconnect()
        {
            LocalGameServer.Current.Disconnect();
        }
    }
}
