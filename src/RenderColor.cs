/*
 * Gets and sets the color of a Renderer's material, using either the shared material or the
 * renderer's own material instance.
 */
using UnityEngine;

public class RenderColor : MonoBehaviour
{
    /// <summary>
    /// When true, writes change the shared material and so every renderer using it.
    /// </summary>
    public bool useSharedMaterial = true;

    private Renderer _renderer;

    public Color color
    {
        get
        {
            return useSharedMaterial ? _renderer.sharedMaterial.color : _renderer.material.color;
        }
        set
        {
            if (_renderer == null) return;

            // With no shared material, the instance material is used even when useSharedMaterial
            // is true.
            if (useSharedMaterial && _renderer.sharedMaterial != null)
                _renderer.sharedMaterial.color = value;
            else
                _renderer.material.color = value;
        }
    }

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }
}
