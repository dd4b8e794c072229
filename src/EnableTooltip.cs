/*
 * Toggles a tooltip object; since the flag starts true, the first call hides it.
 */
using UnityEngine;

public class EnableTooltip : MonoBehaviour
{
    bool enable = true;
    public GameObject Tooltip;

    public void TriggerToolTip()
    {
        enable = !enable;
        Tooltip.SetActive(enable);
    }
}
