/*
 * Adds progress to one achievement when a UI control on the same object is used, when the object
 * is enabled, or when it starts, depending on the chosen source. For the UI source, Awake hooks
 * every supported control type found on the object to Trigger. Single mode counts once per
 * component instance and is re-armed by ResetTrigger, while Repeat counts on every trigger.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AchievementTrigger
    : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("Achievement")]

    [SerializeField]
    private string achievementID;

    [SerializeField]
    private TriggerMode mode = TriggerMode.Repeat;

    [SerializeField]
    private int amount = 1;

    [SerializeField]
    private TriggerSource triggerSource = TriggerSource.UI;

    /// <summary>
    /// Set after the first call that reaches the system. It is not saved, so Single mode counts
    /// again after the object is recreated.
    /// </summary>
    private bool triggered;

    /// <summary>
    /// True only between pointer down and pointer up on this object; it is used to ignore value
    /// changes that do not come from dragging.
    /// </summary>
    private bool userInteracting;

    private void Awake()
    {
        // Listeners are added once in Awake, so controls added to the object later are not hooked.
        if (triggerSource == TriggerSource.UI)
        {
            RegisterEvents();
        }
    }

    private void Start()
    {
        if (triggerSource == TriggerSource.Start)
        {
            Trigger();
        }
    }

    /// <summary>
    /// OnEnable runs before Start and again on every re-enable, so this source counts each
    /// activation.
    /// </summary>
    private void OnEnable()
    {
        if (triggerSource == TriggerSource.OnEnable)
        {
            Trigger();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        userInteracting = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        userInteracting = false;
    }

    private void RegisterEvents()
    {
        Button button = GetComponent<Button>();

        if (button != null)
            button.onClick.AddListener(Trigger);

        Toggle toggle = GetComponent<Toggle>();

        if (toggle != null)
            toggle.onValueChanged.AddListener(
                _ => Trigger()
            );

        Slider slider = GetComponent<Slider>();

        if (slider != null)
        {
            // Slider values set from code also raise onValueChanged, so only changes made while
            // the pointer is held count.
            slider.onValueChanged.AddListener(value =>
            {
                if (userInteracting)
                    Trigger();
            });
        }

        Dropdown dropdown = GetComponent<Dropdown>();

        if (dropdown != null)
            dropdown.onValueChanged.AddListener(
                _ => Trigger()
            );

        TMPro.TMP_Dropdown tmpDropdown =
            GetComponent<TMPro.TMP_Dropdown>();

        if (tmpDropdown != null)
            tmpDropdown.onValueChanged.AddListener(
                _ => Trigger()
            );

        InputField inputField =
            GetComponent<InputField>();

        // onEndEdit fires when editing finishes, not on each keystroke.
        if (inputField != null)
            inputField.onEndEdit.AddListener(
                _ => Trigger()
            );

        TMPro.TMP_InputField tmpInputField =
            GetComponent<TMPro.TMP_InputField>();

        if (tmpInputField != null)
            tmpInputField.onEndEdit.AddListener(
                _ => Trigger()
            );

        Scrollbar scrollbar =
            GetComponent<Scrollbar>();

        if (scrollbar != null)
        {
            scrollbar.onValueChanged.AddListener(value =>
            {
                if (userInteracting)
                    Trigger();
            });
        }

        ScrollRect scrollRect =
            GetComponent<ScrollRect>();

        // ScrollRect changes have no pointer guard, so every position change triggers, including
        // movement that continues after release.
        if (scrollRect != null)
            scrollRect.onValueChanged.AddListener(
                _ => Trigger()
            );
    }

    public void Trigger()
    {
        if (AchievementSystem.Instance == null)
            return;

        // In Single mode a repeat call returns before touching the achievement system; triggered
        // is only set once a call has reached it.
        if (mode == TriggerMode.Single && triggered)
            return;

        AchievementSystem.Instance
            .AddProgress(achievementID, amount);

        triggered = true;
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
    public enum TriggerSource
    {
        UI,
        OnEnable,
        Start
    }

}
