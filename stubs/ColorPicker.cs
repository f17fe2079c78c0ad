// Stands in for the colour-picker package the game uses (not that package): a colour held as hue, saturation and value.
using UnityEngine;

namespace uCPf
{
    public struct HSV
    {
        public float h, s, v, a;

        public static implicit operator Color(HSV c)
        {
            float f = c.h * 6f - Mathf.Floor(c.h * 6f), p = c.v * (1 - c.s), q = c.v * (1 - f * c.s), t = c.v * (1 - (1 - f) * c.s);
            switch (Mathf.FloorToInt(c.h * 6f) % 6)
            {
                case 0: return new Color(c.v, t, p, c.a);
                case 1: return new Color(q, c.v, p, c.a);
                case 2: return new Color(p, c.v, t, c.a);
                case 3: return new Color(p, q, c.v, c.a);
                case 4: return new Color(t, p, c.v, c.a);
                default: return new Color(c.v, p, q, c.a);
            }
        }

        public static HSV FromColor(Color c)
        {
            float max = System.Math.Max(c.r, System.Math.Max(c.g, c.b)), min = System.Math.Min(c.r, System.Math.Min(c.g, c.b)), d = max - min;
            float h = d == 0 ? 0 : max == c.r ? (c.g - c.b) / d : max == c.g ? 2 + (c.b - c.r) / d : 4 + (c.r - c.g) / d;
            return new HSV { h = (h / 6f + 1f) % 1f, s = max == 0 ? 0 : d / max, v = max, a = c.a };
        }
    }

    public class ColorPicker : MonoBehaviour
    {
        public HSV hsv;

        /// <summary>Called with the colour the picker opens on, so that its controls show it.</summary>
        public System.Action<HSV> onShow;

        public Color color
        {
            get => hsv;
            set => hsv = HSV.FromColor(value);
        }

        /// <summary>Opens the picker on a colour.</summary>
        public void Show(Color c)
        {
            color = c;
            onShow?.Invoke(hsv);
            gameObject.SetActive(true);
        }
    }

    /// <summary>A gradient drawn from its corner colours.</summary>
    public class GradationUI : MonoBehaviour
    {
        public Color[] colors = { Color.white, Color.white, Color.white, Color.white };

        public void UpdateColors() { }
    }
}
