/*
 * Fills this object's Image by speed per second while b is true, restarting from 0 after passing
 * 1; speed defaults to 0, leaving the fill still.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleProgress1 : MonoBehaviour {
    public Image image;
    public float speed;
    private float time;
    public bool b=true;

    public void Start()
    {
          image = GetComponent<Image>();
    }

    // Update is called once per frame
    void Update () {
        if (b)
        {
            time += Time.deltaTime*speed;
            image.fillAmount = time;
            if (time > 1)
            {
                time = 0;
            }
        }

    }
}
