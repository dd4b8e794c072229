// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (the engine is not available here):
// component look-ups through the GameObject, enabled with OnEnable/OnDisable, coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// Name, tag, transform and the component look-ups all go to the GameObject that Attach sets,
    /// so before Attach they throw a NullReferenceException; a Unity component always has its
    /// GameObject.
    /// </summary>
    public class Component : Object
    {
        private GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public GameObject gameObject => owner;

        /// <summary>For the engine's own components that play in frame time (audio, video, particles):
        /// becoming active and enabled, ceasing to be, and one frame.</summary>
        internal virtual void OnEngineEnable()
        {
        }

        internal virtual void OnEngineDisable()
        {
        }

        internal virtual void AdvanceFrame()
        {
        }

        public Transform transform => owner.transform;

        public string tag
        {
            get => owner.tag;
            set => owner.tag = value;
        }

        public bool CompareTag(string t) => owner.CompareTag(t);

        public T GetComponent<T>() => owner.GetComponent<T>();

        public Component GetComponent(Type type) => owner.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);

        public T[] GetComponents<T>() => owner.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => owner.SendMessage(methodName, value, options);
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                Host.BehaviourEnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy && Host.EnableDelivered(this);
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = Host.FindMethod(GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = method.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { value };
            return Host.StartCoroutine(this, (IEnumerator)method.Invoke(this, args), methodName);
        }

        public void StopCoroutine(Coroutine routine) => Host.StopCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => Host.StopCoroutine(this, routine);

        public void StopCoroutine(string methodName) => Host.StopCoroutine(this, methodName);

        public void StopAllCoroutines() => Host.StopAllCoroutines(this);

        public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Host.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => Host.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => Host.CancelInvoke(this, methodName);

        public bool IsInvoking(string methodName) => Host.IsInvoking(this, methodName);

        public bool IsInvoking() => Host.IsInvoking(this, null);

        public static void print(object message) => Debug.Log(message);
    }
}
