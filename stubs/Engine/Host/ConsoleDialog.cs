// The host's part of the engine stand-in (Unity is not available here): a file dialog asked while the
// typed commands run takes the next typed line as its answer, as a modal dialog holds the frame loop
// until it is answered.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>The typed lines that RunConsole has read and not yet run; null outside RunConsole.</summary>
        private static BlockingCollection<string> consoleLines;

        /// <summary>The next typed line, null at the end of input: from RunConsole's lines while it runs, else from the console.</summary>
        internal static string ReadConsoleLine()
        {
            if (consoleLines == null)
            {
                return Console.ReadLine();
            }
            return consoleLines.TryTake(out string line, Timeout.Infinite) ? line : null;
        }
    }
}
