// The host's part of the engine stand-in (Unity is not available here) for what plays in frame time:
// audio sources, video players and particle systems; and the reset of the values the host sets
// (input, screen, cursor, audio listener).
using UnityEngine.Video;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Advances audio, video and particles by one frame; the frame loop calls it once a
        /// frame, right after the clock has advanced.</summary>
        internal static void AdvancePlayback()
        {
            AudioSource.AdvanceAll();
            VideoPlayer.AdvanceAll();
            ParticleSystem.AdvanceAll();
        }

        /// <summary>Forgets every source, player and system, and resets input, screen, cursor and listener (a new run).</summary>
        internal static void ResetPlayback()
        {
            AudioSource.All.Clear();
            VideoPlayer.All.Clear();
            ParticleSystem.All.Clear();
            AudioListener.ResetState();
            Input.ResetState();
            Screen.ResetState();
            Cursor.ResetState();
        }
    }
}
