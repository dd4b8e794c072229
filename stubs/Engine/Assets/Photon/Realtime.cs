// Stand-in for Photon Realtime's Player, RoomOptions and TypedLobby (Photon is not available here):
// a player with a nick name and custom properties, and the options of a room.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class Player
    {
        private string nickName = "";

        internal Player()
        {
        }

        /// <summary>The number of the player in its room, in the order of joining; 0 outside a room.</summary>
        internal int ActorNumber;

        public string NickName
        {
            get => nickName;
            set => nickName = value ?? "";
        }

        public Hashtable CustomProperties { get; set; } = new Hashtable();

        /// <summary>Merges the given properties into the player's; a null value removes its key.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null)
            {
                return false;
            }
            foreach (var pair in propertiesToSet)
            {
                if (pair.Value == null)
                {
                    CustomProperties.Remove(pair.Key);
                }
                else
                {
                    CustomProperties[pair.Key] = pair.Value;
                }
            }
            return true;
        }
    }

    public class RoomOptions
    {
        /// <summary>The most players in the room; 0 means no limit.</summary>
        public byte MaxPlayers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }
}
