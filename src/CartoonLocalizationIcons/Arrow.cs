/*
 * Clickable UI arrow that steps a FlagController's sprite backward or forward, depending on its
 * serialized direction. Clicks reach it through the EventSystem, and flagController must be
 * assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

namespace CartoonLocalizationIcons
{
    [HelpURL("https://assetstore.unity.com/packages/slug/225618")]
    public class Arrow : MonoBehaviour, IPointerClickHandler
    {
        private enum ArrowType
        {
            Left,
            Right,
        }

        [SerializeField] private FlagController flagController;
        [SerializeField] private ArrowType arrowType;

        public void OnPointerClick(PointerEventData eventData)
        {
            if(arrowType == ArrowType.Left)
                flagController.ArrowLeft();
            else if(arrowType == ArrowType.Right)
                flagController.ArrowRight();
        }
    }
}
