/*
 * Mirrors this component's enabled state onto a list of other objects: enabling it activates every
 * listed object, and disabling it deactivates them all.
 */
using UnityEngine;
namespace BrataVex.CasualGame
{
    public class PanelView : MonoBehaviour
    {
        [SerializeField] private GameObject[] otherPanels;

        public void OnEnable()
        {
            for (int i = 0; i < otherPanels.Length; i++)
            {
                otherPanels[i].SetActive(true);
            }
        }
        public void OnDisable()
        {
            for (int i = 0; i < otherPanels.Length; i++)
            {
                otherPanels[i].SetActive(false);
            }
        }
    }
}
