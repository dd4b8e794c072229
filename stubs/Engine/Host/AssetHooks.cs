// Host hook for the asset replacements in stubs/Engine/Assets (stand-ins for I2 Localization, Photon,
// Crosstales Radio): the current world, which changes at every Reset (a new run of the program), and
// delivery of work in the frame loop.
using System;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>A token of the current run; a new one after every Reset.</summary>
        internal static object World => context;

        /// <summary>Runs the action in the frame loop of the current run (at the next pump of a frame).</summary>
        internal static void PostToFrameLoop(Action action) => context.Post(_ => action(), null);
    }
}
