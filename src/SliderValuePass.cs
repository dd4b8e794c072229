/*
 * Shows a float as a rounded percentage in this object's Text; 0.456 becomes 46%.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderValuePass : MonoBehaviour
{
    private Text progress;

    private void Start()
    {
        progress = GetComponent<Text>();
    }

    public void UpdateProgress(float value)
    {
        progress.text = Mathf.Round(value * 100).ToString() + "%";
    }
}
