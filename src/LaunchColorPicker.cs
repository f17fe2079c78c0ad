/*
 * Calls Show on the color picker, seeded with this object's Image color, and points the shared
 * ColorSelectionButton at that Image so a later pick recolors this swatch; OnFinished hides the
 * picker panel.
 */
using UnityEngine;
using UnityEngine.UI;
using uCPf;

public class LaunchColorPicker : MonoBehaviour
{

    public GameObject ColorPickerPanel;

    public ColorSelectionButton ColorSelectControl;

    public ColorPicker Picker;

    private Image _thisSwatch;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void OnSwatchClicked()
    {
        _openColorPicker();
    }

    public void OnFinished()
    {
        ColorPickerPanel.SetActive(false);
    }

    private void _openColorPicker()
    {
        // The Image is looked up once on first use and then cached.
        if (_thisSwatch == null)
        {
            _thisSwatch = GetComponent<Image>();
        }

        // This is set before Show so that ColorSelectionButton.OnColorPicked writes into this
        // swatch and not into one opened earlier.
        ColorSelectControl.Swatch = _thisSwatch;

        Color c = _thisSwatch.color;

        Picker.color = c;

        Picker.Show(c);
    }
}
