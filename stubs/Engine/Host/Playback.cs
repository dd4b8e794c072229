// The host's part of the engine stand-in (Unity is not available here) for what plays in frame time:
// audio sources, video players and particle systems; and the reset of the values the host sets
// (input, screen, cursor, audio listener).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Every audio source, video player and particle system made, for the frame loop and the listener's mix.</summary>
        internal static readonly List<Component> FramePlayers = new List<Component>();

        /// <summary>Advances audio, video and particles by one frame; the frame loop calls it once a
        /// frame, right after the clock has advanced.</summary>
        internal static void AdvancePlayback()
        {
            FramePlayers.RemoveAll(Object.IsNull);
            foreach (Component player in FramePlayers.ToArray())
            {
                if (!Object.IsNull(player))
                {
                    player.AdvanceFrame();
                }
            }
        }

        /// <summary>Forgets every source, player and system, and resets input, screen, cursor and listener (a new run).</summary>
        internal static void ResetPlayback()
        {
            FramePlayers.Clear();
            AudioListener.ResetState();
            Input.ResetState();
            Screen.ResetState();
            Cursor.ResetState();
        }
    }
}
