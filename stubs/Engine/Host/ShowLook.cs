// The host's part of the engine stand-in (there is no screen here): `show` tells what a screen would
// show of an object beyond its texts and values: a graphic's colour when it is not white, and its
// place, rotation and scale when they are not the defaults.
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Host
    {
        private static void ShowLook(Component c, StringBuilder sb)
        {
            if (c is Graphic graphic && !graphic.color.Equals(Color.white))
            {
                Color k = graphic.color;
                sb.Append(" color=").Append(F(k.r)).Append(',').Append(F(k.g)).Append(',').Append(F(k.b)).Append(',').Append(F(k.a));
            }
            if (c is RectTransform rt && !rt.anchoredPosition.Equals(Vector2.zero))
            {
                sb.Append(" pos=").Append(F(rt.anchoredPosition.x)).Append(',').Append(F(rt.anchoredPosition.y));
            }
            if (c is Transform t)
            {
                if (!t.localRotation.Equals(Quaternion.identity))
                {
                    AppendVector(sb, " rot=", t.localEulerAngles);
                }
                if (!t.localScale.Equals(Vector3.one))
                {
                    AppendVector(sb, " scale=", t.localScale);
                }
            }
        }

        private static void AppendVector(StringBuilder sb, string label, Vector3 v)
            => sb.Append(label).Append(F(v.x)).Append(',').Append(F(v.y)).Append(',').Append(F(v.z));
    }
}
