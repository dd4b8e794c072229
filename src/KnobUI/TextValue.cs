/*
 * Shows a knob's mapped real value as TextMeshPro text on the same object, refreshed every frame
 * with 0, 1 or 2 decimals.
 */
namespace KnobUI
{
    using TMPro;
    using UnityEngine;

    [ExecuteInEditMode]
    public class TextValue : MonoBehaviour
    {
        [SerializeField] private Knob knob;
        private TMP_Text text;

        [SerializeField] private int decimal_places = 0;

        private void Start()
        {
            // The text component is fetched once here, so it must sit on the same GameObject.
            text = GetComponent<TMP_Text>();
        }

        private void Update()
        {
            switch(decimal_places)
            {
                case 0:text.text = knob.getRealValue().ToString("n0"); break;
                case 1:text.text = knob.getRealValue().ToString("n1"); break;
                case 2:text.text = knob.getRealValue().ToString("n2"); break;
                // Any other decimal_places value falls back to default formatting, with no fixed
                // decimals or group separators.
                default:text.text = knob.getRealValue().ToString(); break;
            }
        }
    }
}
