// Stand-in for UnityEngine's Random (engine not available here): only the members the app calls,
// drawn from one System.Random.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        // max is excluded; min == max gives min; min > max gives a value in (max, min].
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }

            if (min < max)
            {
                return generator.Next(min, max);
            }

            return min - generator.Next(0, min - max);
        }

        public static Color ColorHSV()
        {
            return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f);
        }

        // Alpha is 1.
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, Value());
            float s = Mathf.Lerp(saturationMin, saturationMax, Value());
            float v = Mathf.Lerp(valueMin, valueMax, Value());
            return HsvToRgb(h, s, v);
        }

        private static float Value()
        {
            // NextDouble draws from [0, 1) in double, but Unity's Random.value includes 1.0, so
            // the top end of each ColorHSV range is drawn differently here.
            return (float)generator.NextDouble();
        }

        // Unity's Color.HSVToRGB with hdr on.
        private static Color HsvToRgb(float h, float s, float v)
        {
            if (s == 0f)
            {
                return new Color(v, v, v, 1f);
            }

            if (v == 0f)
            {
                return new Color(0f, 0f, 0f, 1f);
            }

            float scaled = h * 6f;
            int sector = Mathf.FloorToInt(scaled);
            float t = scaled - sector;
            float p = v * (1f - s);
            float q = v * (1f - s * t);
            float u = v * (1f - s * (1f - t));

            switch (sector)
            {
                case 0:
                case 6:
                    return new Color(v, u, p, 1f);
                case 1:
                    return new Color(q, v, p, 1f);
                case 2:
                    return new Color(p, v, u, 1f);
                case 3:
                    return new Color(p, q, v, 1f);
                case 4:
                    return new Color(u, p, v, 1f);
                case 5:
                case -1:
                    return new Color(v, p, q, 1f);
                default:
                    return new Color(0f, 0f, 0f, 1f);
            }
        }
    }
}
