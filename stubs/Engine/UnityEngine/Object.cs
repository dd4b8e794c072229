// Stand-in for UnityEngine.Object (the engine is not available here): names, destroyed objects that
// equal null, Destroy deferred to the end of the frame, Instantiate as a deep copy and the Find functions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        public int GetInstanceID() => instanceId;

        public static implicit operator bool(Object o) => !IsNull(o);

        internal static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        /// <summary>
        /// The engine writes the type's full name, namespace included, as in "Cube
        /// (UnityEngine.GameObject)"; this stub writes only the short name, so the same object
        /// prints as "Cube (GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            Host.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Host.DestroyNow(obj);
            }
        }

        internal virtual void OnDestroyedByEngine()
        {
            destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null && go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            }
            else if (go != null)
            {
                go.sceneHandle = Host.DontDestroyScene;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiator.Copy(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Instantiator.Copy(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Instantiator.Copy(original, null, false, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Instantiator.Copy(original, parent, false, position, rotation);

        private static IEnumerable<T> Live<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in Host.AllGameObjects.ToList())
            {
                if (IsNull(go) || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (go is T t)
                {
                    yield return t;
                }
                foreach (Component c in go.components)
                {
                    if (c is T ct && !IsNull(c))
                    {
                        yield return ct;
                    }
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object => Live<T>(false).FirstOrDefault();

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => Live<T>(includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Live<T>(false).ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live<T>(includeInactive).ToArray();

        public static T FindFirstObjectByType<T>() where T : Object => Live<T>(false).FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => Live<T>(false).FirstOrDefault();

        /// <summary>
        /// The sort mode is ignored here and in the overload below, so results keep the host's
        /// order of game objects, each followed by its components; the engine sorts by instance ID
        /// when FindObjectsSortMode.InstanceID is given.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Live<T>(false).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => Live<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
    }
}
