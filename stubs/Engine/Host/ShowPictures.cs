// The host's part of `show` for pictures (part of the engine stand-in; nothing is drawn here): an
// Image's sprite and a RawImage's texture with their sizes, a graphic that is switched off, and the
// alpha that CrossFadeAlpha gave a graphic.
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        private static void ShowPicture(Component c, StringBuilder sb)
        {
            if (c is Image image && image.sprite != null)
            {
                sb.Append(" sprite=").Append((int)image.sprite.rect.width).Append('x').Append((int)image.sprite.rect.height);
                if (image.sprite.name.Length > 0)
                {
                    sb.Append(' ').Append(Quote(image.sprite.name));
                }
            }
            if (c is RawImage raw && raw.texture != null)
            {
                sb.Append(" texture=").Append(raw.texture.width).Append('x').Append(raw.texture.height);
            }
            if (c is Graphic graphic)
            {
                if (!graphic.enabled)
                {
                    sb.Append(" [off]");
                }
                if (graphic.canvasRenderer != null && graphic.canvasRenderer.GetAlpha() != 1f)
                {
                    sb.Append(" fade=").Append(F(graphic.canvasRenderer.GetAlpha()));
                }
            }
        }
    }
}
