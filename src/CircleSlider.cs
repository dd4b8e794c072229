/*
 * Advances a radial Image fill by speed per second while b is true, wrapping to 0 once past 1, and
 * shows the fill as a percentage in an optional Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleSlider : MonoBehaviour {
    public Image image;

    public float speed = 0.5f;
    private float time = 0;
    public bool b = true;
    public Text progress;
    void Start () {
        image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update () {
        if (b)
        {
           
            time += Time.deltaTime * speed;
            image.fillAmount = time;
            if (progress)
            {
                // Casting truncates, so a fill of 0.456 shows 45%.
                progress.text = ((int)(image.fillAmount * 100)).ToString() + "%";
            }
            if (time > 1)
            {
                time = 0;
            }
        }

    }
}
