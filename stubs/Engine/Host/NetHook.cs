// The host's part of the UnityWebRequest stand-in (the engine is not available here): web requests
// run on background tasks and hand their outcome to the frame loop through the main-thread context.
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>The main-thread context of this run: what is posted to it runs inside Step.</summary>
        internal static SynchronizationContext MainContext => context;

#pragma warning disable CS0420
        internal static void IoStarted() => Interlocked.Increment(ref PendingIo);

        internal static void IoEnded() => Interlocked.Decrement(ref PendingIo);
#pragma warning restore CS0420
    }
}
