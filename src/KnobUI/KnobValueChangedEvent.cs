namespace KnobUI
{
    using UnityEngine.Events;

    /// <summary>
    /// Fired by Knob with its 0–1 value. Serializable, so listeners can be wired in the inspector.
    /// </summary>
    [System.Serializable]
    public class KnobValueChangedEvent : UnityEvent<float>
    {
    }
}
