/*
 * Fades every child Text of this object from opaque to transparent along an easing curve, driven
 * by one shared clock. Each frame the clock grows by elapsed time times Speed, and each child's
 * alpha is set from the eased clock. ShowColor makes the children opaque again and restarts the
 * clock.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFade : MonoBehaviour
{
    public float Threshold = 0.00001f;
    public float Speed = 0.1f;
    public EaseType Type = EaseType.In;

    /// <summary>
    /// One clock is shared by all child texts and advances once per frame, so several children
    /// fade in step.
    /// </summary>
    private float _time;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        this._updateFade();
    }

    public enum EaseType
    {
        None,
        In,
        Out,
        InOut
    }

    /// <summary>
    /// Maps progress to an eased value. In gives 1 - cos(progress * π / 2), so progress 0.5 gives
    /// about 0.29. Out gives the sine of the same angle, about 0.71. InOut uses SmoothStep. Lerp
    /// and SmoothStep clamp the result to 0..1.
    /// </summary>
    public static float Ease(float progress, EaseType type)
    {
        if (type == EaseType.None)
        {
            return progress;
        }
        else if (type == EaseType.In)
        {
            float cos = Mathf.Cos(progress * Mathf.PI * 0.5f);
            return Mathf.Lerp(0f, 1f, 1f - cos);
        }
        else if (type == EaseType.Out)
        {
            float sin = Mathf.Sin(progress * Mathf.PI * 0.5f);
            return Mathf.Lerp(0f, 1f, sin);
        }
        return Mathf.SmoothStep(0f, 1f, progress);
    }

    [ContextMenu("Show text")]
    public void ShowColor()
    {
        foreach (Transform child in this.transform)
        {
            Text childText = child.GetComponent<Text>();
            if (childText != null)
            {
                this._showColor(childText);
            }
        }
    }

    private void _updateFade()
    {
        // With the default Speed of 0.1, the clock reaches 1 and the text reaches full
        // transparency after 10 seconds.
        this._time += Time.deltaTime * Speed;
        foreach (Transform child in this.transform)
        {
            Text childText = child.GetComponent<Text>();
            if (childText != null)
            {
                this._fadeText(childText);
            }
        }
    }

    private void _showColor(Text textObj)
    {
        this._time = 0f;
        textObj.color = new Color(textObj.color.r, textObj.color.g, textObj.color.b, 1.0f);
    }

    private void _fadeText(Text textObj)
    {
        float newAlphaValue = 0f;

        // A child at or below Threshold resets the clock for all children. An opaque child beside
        // a faded one is therefore recomputed each frame from a clock near 0 and stays close to
        // full alpha.
        if (textObj.color.a > Threshold)
        {
            newAlphaValue = Mathf.Lerp(1.0f, 0f, Ease(this._time, this.Type));
        }
        else
        {
            this._time = 0f;
            newAlphaValue = 0f;
        }

        textObj.color = new Color(textObj.color.r, textObj.color.g, textObj.color.b, newAlphaValue);
    }
}
