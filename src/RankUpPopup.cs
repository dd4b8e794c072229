/*
 * Shows a fading popup with the localized name and sprite of a newly reached rank whenever the
 * ranking system raises its rank-changed event. Start hides the popup and subscribes, and
 * OnDestroy unsubscribes. Each event restarts a single coroutine that fades in, waits, fades out
 * and hides the popup.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankUpPopup : MonoBehaviour
{
    [Header("Popup")]
    [SerializeField]
    private GameObject popupRoot;

    [SerializeField]
    private CanvasGroup canvasGroup;

    [SerializeField]
    private TMP_Text rankNameText;

    [SerializeField]
    private Image rankImage;

    [Header("Zeiten")]
    [SerializeField]
    private float fadeDuration = 0.4f;

    [SerializeField]
    private float displayTime = 3f;

    private Coroutine popupRoutine;

    private void Start()
    {
        popupRoot.SetActive(false);
        canvasGroup.alpha = 0f;

        // Only subscribes if the ranking singleton already exists at this point; otherwise no
        // popup ever shows.
        if (UserRankingSystem.Instance != null)
        {
            UserRankingSystem.Instance.OnRankChanged += ShowPopup;
        }
    }

    private void OnDestroy()
    {
        if (UserRankingSystem.Instance != null)
        {
            UserRankingSystem.Instance.OnRankChanged -= ShowPopup;
        }
    }

    private void ShowPopup(int rankIndex)
    {
        if (popupRoutine != null)
        {
            // A new rank-up cancels the running popup, so the latest rank replaces it
            // mid-animation.
            StopCoroutine(popupRoutine);
        }

        popupRoutine = StartCoroutine(PopupRoutine(rankIndex));
    }

    private IEnumerator PopupRoutine(int rankIndex)
    {
        var data = UserRankingSystem.Instance.GetRankData(rankIndex);

        if (data == null)
        {
            // An index outside the rank list shows nothing.
            yield break;
        }

        rankNameText.text = LocalizationManager.GetTranslation(data.rankName);
        rankImage.sprite = data.rankSprite;

        popupRoot.SetActive(true);

        yield return Fade(0f, 1f);

        yield return new WaitForSeconds(displayTime);

        yield return Fade(1f, 0f);

        popupRoot.SetActive(false);
    }

    private IEnumerator Fade(float from, float to)
    {
        float t = 0f;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;

            canvasGroup.alpha =
                Mathf.Lerp(from, to, t / fadeDuration);

            yield return null;
        }

        // The last frame can stop short of the target, so the end value is set exactly. With a
        // zero duration the loop is skipped and alpha jumps.
        canvasGroup.alpha = to;
    }
}
