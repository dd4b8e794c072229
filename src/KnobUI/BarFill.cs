/*
 * Copies a knob's normalized 0–1 value into an Image's fillAmount every frame, including in edit
 * mode.
 */
namespace KnobUI
{
    using UnityEngine;
    using UnityEngine.UI;

    [ExecuteInEditMode]
    public class BarFill : MonoBehaviour
    {
        [SerializeField] private Knob knob;
        [SerializeField] private Image fill_image;

        private void Update()
        {
            fill_image.fillAmount = knob.getKnobValue();
        }
    }
}
