/*
 * Forwards show, hide and toggle requests for one window id to an assigned WindowManager; without
 * a manager each method logs an error naming this object and does nothing.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour
{
    /// <summary>
    /// Passed unchanged to every WindowManager call.
    /// </summary>
    [SerializeField] private string windowId;
    [SerializeField] private WindowManager windowManager;

    public void OpenWindow()
    {
        if (windowManager == null)
        {
            Debug.LogError("No WindowManager assigned on " + gameObject.name);
            return;
        }

        windowManager.ShowWindow(windowId);
    }

    public void CloseWindow()
    {
        if (windowManager == null)
        {
            Debug.LogError("No WindowManager assigned on " + gameObject.name);
            return;
        }

        windowManager.HideWindow(windowId);
    }

    public void ToggleWindow()
    {
        if (windowManager == null)
        {
            Debug.LogError("No WindowManager assigned on " + gameObject.name);
            return;
        }

        windowManager.ToggleWindow(windowId);
    }
}
