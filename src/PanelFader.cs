/*
 * Shows one panel of panels at a time and crossfades to another on request. Start shows the panel
 * at index 0, hides the rest and adds a CanvasGroup to any panel without one. ShowPanel starts
 * FadeTransition, which fades the current panel out and the target in together, then deactivates
 * the old panel and updates currentPanelIndex. isTransitioning blocks new requests until that
 * finishes.
 */
using System.Collections;
using UnityEngine;

public class PanelFader : MonoBehaviour
{
    [SerializeField] private GameObject[] panels;
    [SerializeField] private float fadeDuration = 0.5f;

    private int currentPanelIndex = 0;
    private bool isTransitioning = false;

    void Start()
    {
        for(int i = 0; i < panels.Length; i++)
        {
            CanvasGroup cg = GetCanvasGroup(panels[i]);
            if(i == currentPanelIndex)
            {
                cg.alpha = 1f;
                panels[i].SetActive(true);
            }
            else
            {
                cg.alpha = 0f;
                panels[i].SetActive(false);
            }
        }
    }

    public void ShowPanel(int targetIndex)
    {
        // Requests made during a fade, for the panel already shown, or out of range are ignored.
        if(isTransitioning || targetIndex == currentPanelIndex || targetIndex < 0 || targetIndex >= panels.Length)
        {
            return;
        }
        StartCoroutine(FadeTransition(targetIndex));
    }

    private IEnumerator FadeTransition(int targetIndex)
    {
        isTransitioning = true;

        GameObject currentPanel = panels[currentPanelIndex];
        GameObject nextPanel = panels[targetIndex];

        CanvasGroup currentCG = GetCanvasGroup(currentPanel);
        CanvasGroup nextCG = GetCanvasGroup(nextPanel);

        nextPanel.SetActive(true);
        nextCG.alpha = 0f;

        float timer = 0f;

        while(timer < fadeDuration)
        {
            timer += Time.deltaTime;
            float t = timer / fadeDuration;

            currentCG.alpha = Mathf.Lerp(1f, 0f, t);
            nextCG.alpha = Mathf.Lerp(0f, 1f, t);

            yield return null;
        }

        // Pins the final alpha values, since the last frame's timer can pass fadeDuration.
        currentCG.alpha = 0f;
        nextCG.alpha = 1f;

        currentPanel.SetActive(false);
        currentPanelIndex = targetIndex;
        isTransitioning = false;
    }

    private CanvasGroup GetCanvasGroup(GameObject panel)
    {
        CanvasGroup cg = panel.GetComponent<CanvasGroup>();
        if(cg == null)
        {
            cg = panel.AddComponent<CanvasGroup>();
        }
        return cg;
    }

    public void NextPanel()
    {
        int nextIndex = (currentPanelIndex + 1) % panels.Length;
        ShowPanel(nextIndex);
    }

    public void PreviousPanel()
    {
        // Wraps at both ends: with 4 panels, next from 3 is 0, and previous from 0 is (0 - 1 + 4)
        // % 4 = 3.
        int prevIndex = (currentPanelIndex - 1 + panels.Length) % panels.Length;
        ShowPanel(prevIndex);
    }
}
