// Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey (engine not available
// here): the keys and Evaluate (blend mode). A new gradient is white and opaque, as in Unity.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    // [Serializable] so that the serializer defaults give a component's Gradient field a value,
    // as Unity does.
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        [SerializeField] private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = SortedColorKeys(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = SortedAlphaKeys(value); }
        }

        // Before the first key the first key holds, after the last the last; between two keys
        // the channels blend linearly.
        public Color Evaluate(float time)
        {
            // No gradient mode is stored, so keys always blend as below; Unity's Fixed mode
            // instead holds each key's colour until the next key.
            Color color = Color.white;

            if (m_ColorKeys.Length > 0)
            {
                int i = 0;

                while (i < m_ColorKeys.Length && m_ColorKeys[i].time < time)
                {
                    i++;
                }

                if (i == 0)
                {
                    color = m_ColorKeys[0].color;
                }
                else if (i == m_ColorKeys.Length)
                {
                    color = m_ColorKeys[i - 1].color;
                }
                else
                {
                    GradientColorKey from = m_ColorKeys[i - 1];
                    GradientColorKey to = m_ColorKeys[i];
                    float t = Fraction(from.time, to.time, time);
                    color = new Color(
                        from.color.r + (to.color.r - from.color.r) * t,
                        from.color.g + (to.color.g - from.color.g) * t,
                        from.color.b + (to.color.b - from.color.b) * t,
                        1f);
                }
            }

            float alpha = 1f;

            if (m_AlphaKeys.Length > 0)
            {
                int i = 0;

                while (i < m_AlphaKeys.Length && m_AlphaKeys[i].time < time)
                {
                    i++;
                }

                if (i == 0)
                {
                    alpha = m_AlphaKeys[0].alpha;
                }
                else if (i == m_AlphaKeys.Length)
                {
                    alpha = m_AlphaKeys[i - 1].alpha;
                }
                else
                {
                    GradientAlphaKey from = m_AlphaKeys[i - 1];
                    GradientAlphaKey to = m_AlphaKeys[i];
                    alpha = from.alpha + (to.alpha - from.alpha) * Fraction(from.time, to.time, time);
                }
            }

            color.a = alpha;
            return color;
        }

        private static float Fraction(float from, float to, float time)
        {
            if (to <= from)
            {
                return 1f;
            }

            return (time - from) / (to - from);
        }

        private static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys)
        {
            GradientColorKey[] sorted = (GradientColorKey[])keys.Clone();
            Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            return sorted;
        }

        private static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] sorted = (GradientAlphaKey[])keys.Clone();
            Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
            return sorted;
        }
    }
}
