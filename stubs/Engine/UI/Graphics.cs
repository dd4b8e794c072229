// Stand-in for UnityEngine.UI's graphics (the engine is not available here): Graphic with color,
// material and CrossFadeAlpha (the CanvasRenderer's alpha animated in the frame loop), Image with a
// clamped fillAmount, RawImage and the legacy Text. Nothing is drawn.
using System.Collections;

namespace UnityEngine
{
    /// <summary>Holds the alpha that Graphic.CrossFadeAlpha animates; the graphic's color alpha multiplies it.</summary>
    public sealed class CanvasRenderer : Component
    {
        /// <summary>
        /// Only the alpha is kept; the engine's CanvasRenderer also holds the color, mesh and
        /// materials it draws.
        /// </summary>
        private float alpha = 1f;

        public float GetAlpha() => alpha;

        public void SetAlpha(float value) => alpha = value;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : MonoBehaviour
    {
        private static Material defaultMaterial;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        private Coroutine fade;

        public static Material defaultGraphicMaterial => defaultMaterial ??= new Material(Shader.Find("UI/Default"));

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultGraphicMaterial;
            set => m_Material = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();

        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>Fades the CanvasRenderer's alpha to the target over the duration, frame by frame.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CanvasRenderer r = canvasRenderer;
            if (fade != null)
            {
                StopCoroutine(fade);
                fade = null;
            }
            if (r == null)
            {
                return;
            }
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                r.SetAlpha(alpha);
                return;
            }
            fade = StartCoroutine(Fade(r, r.GetAlpha(), alpha, duration, ignoreTimeScale));
        }

        private IEnumerator Fade(CanvasRenderer r, float from, float to, float duration, bool ignoreTimeScale)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                r.SetAlpha(Mathf.Lerp(from, to, elapsed / duration));
                yield return null;
            }
            r.SetAlpha(to);
            fade = null;
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        public bool fillClockwise
        {
            get => m_FillClockwise;
            set => m_FillClockwise = value;
        }
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }
    }

    public class Text : Graphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }
}
