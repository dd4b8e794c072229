/*
 * Raises this object's Slider value by speed per second while b is true, wrapping to 0 once the
 * count passes 1, so the slider sweeps 0 to 1 repeatedly.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderRunTo1 : MonoBehaviour {
    public Slider slider;
    public float speed = 0.5f;
    private float time = 0;
    public bool b = true;
    void Start () {
        slider = GetComponent<Slider>();
    }

    // Update is called once per frame
    void Update () {
        if (b)
        {
            time += Time.deltaTime * speed;
            slider.value = time;
            if (time > 1)
            {
                time = 0;
            }
        }

    }
}
