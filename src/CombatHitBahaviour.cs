/*
 * Flashes the sprite in HitColor when HitMe is called, then restores the colour read in Start once
 * EffectDurationMs has passed; Update checks this each frame. HitMe does nothing until Start has
 * found a SpriteRenderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatHitBahaviour : MonoBehaviour
{
    private SpriteRenderer _renderer;
    private Color _originalColor;
    private bool _isHit;
    private float _hitStartTime;

    public Color HitColor = Color.red;
    public int EffectDurationMs = 200;

    private void Start()
    {
        _gatherComponents();
    }

    private void Update()
    {
        _runEffect();
    }

    public void HitMe()
    {
        if (_renderer == null) return;

        _isHit = true;
        // Each call restarts the timer, so repeated hits keep the tint until EffectDurationMs
        // after the last one.
        _hitStartTime = Time.time;
        _renderer.color = HitColor;
    }

    private void _gatherComponents()
    {
        _renderer = GetComponent<SpriteRenderer>();
        if (_renderer == null)
        {
            Debug.LogError($"CombatHitBehaviour needs a Sprite Renderer to work on {gameObject.name}");
            return;
        }

        // Read only here, so a tint set later by other code is lost when an effect ends.
        _originalColor = _renderer.color;
    }

    private void _stopEffect()
    {
        _isHit = false;
        if (_renderer == null) return;
        _renderer.color = _originalColor;
    }

    private void _runEffect()
    {
        if (!_isHit) return;

        // Converts the duration to seconds; 200 ms gives 0.2 s added to the hit start time.
        float seconds = EffectDurationMs / 1000f;
        float hitEnds = _hitStartTime + seconds;
        if (Time.time >= hitEnds)
        {
            _stopEffect();
        }
    }
}
