// Stand-in for UnityEngine.ScriptableObject and Resources (the engine is not available here): data
// objects made with CreateInstance get the serializer's defaults; unloading assets is done at once.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            Serializer.ApplyDefaults(instance);
            return instance;
        }
    }

    public static class Resources
    {
        /// <summary>Nothing is kept that could be unloaded: the operation is done at once.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
