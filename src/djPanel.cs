/*
 * Every frame, shows panelRoot only while DJAuthorizationManager exists and reports authorization,
 * and hides it otherwise.
 */
using UnityEngine;

public class djPanel : MonoBehaviour
{
    [SerializeField] private GameObject panelRoot;

    private void Update()
    {
        UpdateVisibility();
    }

    public void UpdateVisibility()
    {
        if (DJAuthorizationManager.Instance == null)
        {
            panelRoot.SetActive(false);
            return;
        }

        bool isDJ =
            DJAuthorizationManager.Instance.IsAuthorized;

        panelRoot.SetActive(isDJ);
    }
}
