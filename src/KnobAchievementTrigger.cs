/*
 * Polls a knob each frame while the pointer is held on it and adds progress to one achievement
 * whenever the knob's value moves. The first held frame only records a baseline. Later frames
 * count when the value differs from the last one seen, with Single and Repeat modes working as in
 * AchievementTrigger.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class KnobAchievementTrigger
    : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("Achievement")]

    [SerializeField]
    private string achievementID;

    [SerializeField]
    private TriggerMode mode = TriggerMode.Repeat;

    [SerializeField]
    private int amount = 1;

    private KnobUI.Knob knob;

    private float lastValue;

    /// <summary>
    /// Set once and never cleared, so only the very first press records a baseline; a value changed
    /// while the knob is not held counts as a change on the next held frame.
    /// </summary>
    private bool initialized;

    private bool triggered;

    private bool userInteracting;

    private void Awake()
    {
        knob = GetComponent<KnobUI.Knob>();
    }
    public void OnPointerDown(PointerEventData eventData)
    {
        userInteracting = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        userInteracting = false;
    }

    private void Update()
    {
        if (knob == null)
            return;

        if (!userInteracting)
            return;

        float current = knob.getKnobValue();

        // Beim ersten Frame nur initialisieren
        if (!initialized)
        {
            lastValue = current;
            initialized = true;
            return;
        }

        // Nur triggern wenn sich der Wert ändert
        if (Mathf.Approximately(current, lastValue))
            return;

        // The baseline moves even when Single mode then returns, so later frames compare against
        // the latest value.
        lastValue = current;

        if (mode == TriggerMode.Single && triggered)
            return;

        // A continuous turn adds the amount on every frame in which the value changed.
        if (AchievementSystem.Instance != null)
        {
            AchievementSystem.Instance
                .AddProgress(achievementID, amount);

            triggered = true;
        }
    }

    public void ResetTrigger()
    {
        triggered = false;
    }

    public enum TriggerMode
    {
        Single,
        Repeat
    }
}
