using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a short message over its character, such as the damage of a hit, and clears it again
/// DISPLAY_SECONDS later.
/// </summary>
public class FeedbackText : MonoBehaviour
{
    [Header("Set on bp")]
    public Text DisplayText;

    private const float DISPLAY_SECONDS = 1f;

    private bool _isShowing;
    private float _startTime;

    private void Update()
    {
        _runEffect();
    }

    /// <summary>
    /// A new message replaces one still showing and restarts the clock.
    /// </summary>
    public void RunOnce(string message)
    {
        DisplayText.text = message;
        _startTime = Time.time;
        _isShowing = true;
    }

    private void _runEffect()
    {
        if (!_isShowing) return;
        if (Time.time < _startTime + DISPLAY_SECONDS) return;

        _isShowing = false;
        DisplayText.text = "";
    }
}
