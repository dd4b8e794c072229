/*
 * Rotary UI knob whose normalized value in 0..1 changes when the user presses the left mouse
 * button over it and drags vertically. Each frame, Update rotates the control image between
 * start_rotation and end_rotation, draws a radial fill for the current value and a range arc for
 * the full sweep, and raises OnValueChanged when the value moves. getRealValue maps the value onto
 * minimum_value..maximum_value, and SetKnobValue sets it from code. It also runs in edit mode, so
 * inspector edits show immediately.
 */
namespace KnobUI
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [ExecuteInEditMode]
    public class Knob : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// True when start_rotation exceeds end_rotation. It is recomputed each frame in
        /// updateKnobControl, so SetKnobValue uses the value from the last update.
        /// </summary>
        public bool clockwise { get; private set; }

        [Range(-180, 180)] public float end_rotation = 90;

        [SerializeField] private Image knob_control;
        [SerializeField] private Image knob_range;
        [SerializeField] private Image knob_fill;

        [SerializeField] [Range(1, 10)] private float control_sensitivity = 5;

        [SerializeField] private Color fill_color = Color.green;
        [SerializeField] private Color range_color = Color.black;

        [SerializeField] [Range(0, 1)] private float knob_value;

        [Range(-180, 180)] public float start_rotation;

        [Space(30f)]
        [SerializeField] private float minimum_value; // knob start value
        [SerializeField] private float maximum_value = 1; // knob end value

        private float knob_rotation;
        private bool is_mouse_on;
        private bool clicked_on_knob;

        [Header("Events")]
        public KnobValueChangedEvent OnValueChanged = new KnobValueChangedEvent();
        /// <summary>
        /// -1 lies outside 0..1, so the first Update always raises OnValueChanged with the initial
        /// value.
        /// </summary>
        private float previousValue = -1f;

        private void Update()
        {
            updateKnobControl();
            updateKnobFill();
            updateKnobRange();

            if(!Mathf.Approximately(previousValue, knob_value))
            {
                previousValue = knob_value;
                OnValueChanged.Invoke(knob_value);
            }
        }

        private void updateKnobControl()
        {
            clockwise = start_rotation > end_rotation;

            // The press must begin over the knob, but dragging continues after the pointer leaves,
            // until the button is released anywhere.
            if(Input.GetMouseButtonDown(0) && is_mouse_on)
                clicked_on_knob = true;

            if(Input.GetMouseButtonUp(0))
                clicked_on_knob = false;

            // Moving the mouse upward raises the value; for example, axis 2 at 60 fps with
            // sensitivity 5 adds about 0.17.
            if(clicked_on_knob)
                knob_value += Input.GetAxis("Mouse Y") * Time.deltaTime * control_sensitivity;

            knob_value = Mathf.Clamp01(knob_value);
            // For example, start 0, end 90 and value 0.5 give a rotation of 45 degrees.
            knob_rotation = Mathf.Lerp(start_rotation, end_rotation, knob_value);
            knob_control.transform.rotation = Quaternion.Euler(0f, 0f, knob_rotation);
        }

        private void updateKnobFill()
        {
            knob_fill.transform.rotation = Quaternion.Euler(0f, 0f, clockwise ? start_rotation : start_rotation);
            knob_fill.fillClockwise = clockwise;
            // The fill covers the value's share of the sweep: a 90-degree sweep is 0.25 of a
            // circle, so value 0.5 fills 0.125.
            knob_fill.fillAmount = clockwise ? knob_value *((start_rotation - end_rotation) / 360) : knob_value *((end_rotation - start_rotation) / 360);
            knob_fill.color = fill_color;
        }

        private void updateKnobRange()
        {
            knob_range.transform.rotation = Quaternion.Euler(0f, 0f, clockwise ? start_rotation : start_rotation);
            knob_range.fillClockwise = clockwise;
            // The range arc shows the whole sweep as a fraction of a full turn.
            knob_range.fillAmount = clockwise ? (start_rotation - end_rotation) / 360 : (end_rotation - start_rotation) / 360;
            knob_range.color = range_color;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            is_mouse_on = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            is_mouse_on = false;
        }

        public float getKnobValue()
        {
            return knob_value;
        }

        public float getRealValue()
        {
            // For example, minimum 0, maximum 10 and knob value 0.3 give 3.
            return Mathf.Lerp(minimum_value, maximum_value, knob_value);
        }

        /// <summary>
        /// Clamps the input, so 1.5 becomes 1, and applies rotation and fill immediately instead of
        /// waiting for Update.
        /// </summary>
        public void SetKnobValue(float value)
        {
            knob_value = Mathf.Clamp01(value);
            knob_rotation = Mathf.Lerp(start_rotation, end_rotation, knob_value);

            if(knob_control != null)
                knob_control.transform.rotation = Quaternion.Euler(0f, 0f, knob_rotation);

            if(knob_fill != null)
            {
                knob_fill.fillClockwise = clockwise;
                knob_fill.fillAmount = clockwise ? knob_value *((start_rotation - end_rotation) / 360) : knob_value *((end_rotation - start_rotation) / 360);

                // Updating previousValue here keeps the next Update from raising the same change a
                // second time.
                if(!Mathf.Approximately(previousValue, knob_value))
                {
                    previousValue = knob_value;
                    OnValueChanged.Invoke(knob_value);
                }
            }
        }
    }
}
