/*
 * Links buttons to GameObjects so that at most one linked object is active, and remembers the
 * choice in PlayerPrefs. Awake wires each button's click to SelectObject with its index. Start
 * hides every object, then restores the saved index if it is in range, and otherwise uses
 * defaultSelectedIndex. Button clicks, public calls and the default selection are saved, so later
 * starts load them as the saved index. Restoring from the save does not write it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIObjectSelector : MonoBehaviour
{
    [System.Serializable]
    public class SelectableObject
    {
        public Button button;           // UI Button to select
        public GameObject targetObject; // GameObject linked to the button
    }

    [Header("UI Button -> GameObject Pairs")]
    [SerializeField] private SelectableObject[] selectableObjects;

    [Header("Optional")]
    [Tooltip("-1 = Load last saved selection. If no save exists, nothing is selected.")]
    [SerializeField] private int defaultSelectedIndex = -1;

    private const string SAVE_KEY = "SelectedObject";
    private int currentSelectedIndex = -1;

    private void Awake()
    {
        // Attach button listeners
        for (int i = 0; i < selectableObjects.Length; i++)
        {
            // Each lambda needs its own copy of the index; capturing the shared loop variable i
            // would give every button its final value.
            int index = i;

            // A null button is skipped, but its object can still be selected by index.
            if (selectableObjects[index].button != null)
            {
                selectableObjects[index].button.onClick.AddListener(() =>
                {
                    SelectObject(index);
                });
            }
        }
    }

    private void Start()
    {
        DeselectAll();

        // Load saved selection
        if (PlayerPrefs.HasKey(SAVE_KEY))
        {
            int savedIndex = PlayerPrefs.GetInt(SAVE_KEY);

            // A saved index outside the current array falls through to the default.
            if (savedIndex >= 0 && savedIndex < selectableObjects.Length)
            {
                SelectObject(savedIndex, false);
                return;
            }
        }

        // Otherwise use default selection
        if (defaultSelectedIndex >= 0 &&
            defaultSelectedIndex < selectableObjects.Length)
        {
            SelectObject(defaultSelectedIndex);
        }
    }

    public void SelectObject(int index)
    {
        SelectObject(index, true);
    }

    private void SelectObject(int index, bool saveSelection)
    {
        // An out-of-range index leaves the current selection and the saved value untouched.
        if (index < 0 || index >= selectableObjects.Length)
            return;

        currentSelectedIndex = index;

        for (int i = 0; i < selectableObjects.Length; i++)
        {
            if (selectableObjects[i].targetObject != null)
            {
                // For example, index 2 of 4 activates object 2 and deactivates objects 0, 1 and 3.
                selectableObjects[i].targetObject.SetActive(i == index);
            }
        }

        if (saveSelection)
        {
            PlayerPrefs.SetInt(SAVE_KEY, index);
            PlayerPrefs.Save();
        }
    }

    public void DeselectAll()
    {
        // The saved key is kept, so the next Start restores the earlier choice.
        currentSelectedIndex = -1;

        for (int i = 0; i < selectableObjects.Length; i++)
        {
            if (selectableObjects[i].targetObject != null)
            {
                selectableObjects[i].targetObject.SetActive(false);
            }
        }
    }

    public int GetCurrentSelection()
    {
        // -1 means nothing is selected.
        return currentSelectedIndex;
    }

    public void ClearSavedSelection()
    {
        // The objects currently shown stay as they are; only the next Start is affected.
        PlayerPrefs.DeleteKey(SAVE_KEY);
        PlayerPrefs.Save();
    }
}
