using UnityEngine;
using UnityEngine.UI;
using uCPf;

public class ColorSelectionButton : MonoBehaviour
{
    [Header("Set on instance")]
    public ColorPicker Picker;
    public PaperDollFactory DollUpdater;

    [Header("Set procedurally")]
    public Image Swatch;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Colours whichever swatch LaunchColorPicker last assigned, then refreshes the doll. With no
    /// swatch set it does nothing, not even the doll refresh.
    /// </summary>
    public void OnColorPicked()
    {
        // Falls back to a ColorPicker on this object.
        if (Picker == null)
        {
            Picker = GetComponent<ColorPicker>();
        }

        if (Swatch == null) { return; }

        Swatch.color = Picker.hsv;

        DollUpdater.UpdateSwatches();
    }
}
