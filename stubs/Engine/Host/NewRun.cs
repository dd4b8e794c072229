// The host's part of the engine stand-in (Unity is not available here): a new run of the program in the
// same process ends the objects of the previous run, so that they equal null as they would in a new
// process (the app's static singletons then see no live instance).
using System.Linq;

namespace UnityEngine
{
    public static partial class Host
    {
        private static void EndPreviousRun()
        {
            foreach (GameObject go in AllGameObjects.ToList())
            {
                foreach (Component c in go.components)
                {
                    c.OnDestroyedByEngine();
                }
                go.OnDestroyedByEngine();
            }
        }
    }
}
