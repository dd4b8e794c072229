// Stand-in for the engine's Canvas, CanvasGroup, CanvasScaler, AspectRatioFitter and LayoutRebuilder
// (the engine is not available here): the values the scripts read and write; the fitter sizes its
// RectTransform; there is no layout pass to rebuild.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        [SerializeField] private bool m_IgnoreParentGroups;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public bool blocksRaycasts
        {
            get => m_BlocksRaycasts;
            set => m_BlocksRaycasts = value;
        }

        public bool ignoreParentGroups
        {
            get => m_IgnoreParentGroups;
            set => m_IgnoreParentGroups = value;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] protected float m_ScaleFactor = 1f;

        public float scaleFactor
        {
            get => m_ScaleFactor;
            set => m_ScaleFactor = Mathf.Max(0.01f, value);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get => m_AspectMode;
            set
            {
                m_AspectMode = value;
                UpdateRect();
            }
        }

        public float aspectRatio
        {
            get => m_AspectRatio;
            set
            {
                m_AspectRatio = Mathf.Clamp(value, 0.001f, 1000f);
                UpdateRect();
            }
        }

        /// <summary>Sizes the RectTransform for the mode, as the engine's layout pass does.</summary>
        private void UpdateRect()
        {
            var rt = (RectTransform)transform;
            Vector2 size = rt.sizeDelta;
            // This stub resizes only when aspectMode or aspectRatio is set, and it treats
            // sizeDelta as the size. The engine refits in its layout pass, works from the rect's
            // size and, in the parent modes, stretches the anchors to the parent. For example,
            // with a parent of 800x400 and ratio 1, FitInParent gives 400x400 and EnvelopeParent
            // gives 800x800.
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rt.sizeDelta = new Vector2(size.x, size.x / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rt.sizeDelta = new Vector2(size.y * m_AspectRatio, size.y);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    if (rt.parent is RectTransform parent)
                    {
                        Vector2 p = parent.rect.size;
                        bool fitWidth = (p.y * m_AspectRatio < p.x) ^ (m_AspectMode == AspectMode.FitInParent);
                        rt.sizeDelta = fitWidth ? new Vector2(p.x, p.x / m_AspectRatio) : new Vector2(p.y * m_AspectRatio, p.y);
                    }
                    break;
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>There is no layout pass in the stand-in: nothing to rebuild.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
