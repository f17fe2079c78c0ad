/*
 * Builds the character creator's paper doll designer under a given parent and returns its
 * PaperDollFactory, filled with placeholder part sprites, DollPart assets, part sliders and five
 * colour swatches. Each part slider takes its range from the size of the list it steps through, so
 * every list is filled before any slider is made. All five swatches open one shared picker panel,
 * and that panel has a single ColorSelectionButton whose DollUpdater is the factory. The picker's
 * three HSV sliders feed that button, and they are set to match the picker each time it shows,
 * without firing their listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using uCPf;

public static partial class GameScene
{
    /// <summary>
    /// The paper doll designer of the character creator: the preview, the part sliders, the colour
    /// swatches with their colour picker, and the blank placeholder parts it draws from.
    /// </summary>
    private static PaperDollFactory _buildPaperDoll(Transform parent, EventSystem eventSystem)
    {
        PaperDollFactory doll = _add<PaperDollFactory>("DollDesigner", parent);
        Transform designer = doll.transform;
        doll.eventSys = eventSystem;
        doll.Preview = _add<Image>("Preview", designer);
        doll.Preview.sprite = _sprite("Player");
        doll.BeardOverlay = _sprite("Beard Overlay");
        doll.ArmorList = _sprites("Clothes", "LeatherArmor", "Chainmail");
        doll.HairList = _sprites("Hood", "Short Hair", "Long Hair");
        doll.BeardList = _sprites("Beard");
        doll.MainHandList = _sprites("Main Hand Straight", "Main Hand Raised", "Main Hand Lowered");
        doll.OffHandList = _sprites("Off Hand Straight", "Off Hand Raised", "Off Hand Lowered");
        doll.EyeList = new List<DollPart> { _dollPart("Eyes", DollPart.Gender.None) };
        doll.HeadList = new List<DollPart> { _dollPart("Face", DollPart.Gender.None), _dollPart("Face Male", DollPart.Gender.Male), _dollPart("Face Female", DollPart.Gender.Female) };
        doll.MainItemList = new List<DollPart> { _dollPart("Shortsword", DollPart.Gender.None), _dollPart("Longsword", DollPart.Gender.None) };
        // Index 1 is the Longsword, the second entry in the list above; it is the only item whose
        // main-hand position is set here.
        doll.MainItemList[1].MainHand = DollPart.HandPosition.High;
        doll.OffItemList = new List<DollPart> { _dollPart("Shield", DollPart.Gender.None) };

        // With three hair sprites this slider runs from -1 to 2, starting one below the first
        // index, and the beard slider follows the same rule. The listener discards the new value
        // and calls the change method with no arguments.
        doll.HairSlider = _slider("HairSlider", designer, -1, doll.HairList.Count - 1, _ => doll.HairSliderChange());
        doll.EyeSlider = _slider("EyeSlider", designer, 0, doll.EyeList.Count - 1, _ => doll.EyeSliderChange());
        doll.HeadSlider = _slider("HeadSlider", designer, 0, doll.HeadList.Count - 1, _ => doll.HeadSliderChange());
        doll.BeardSlider = _slider("BeardSlider", designer, -1, doll.BeardList.Count - 1, _ => doll.BeardSliderChange());
        // Two positions only, 0 and 1, whatever the part lists hold.
        doll.BodyTypeSlider = _slider("BodyTypeSlider", designer, 0, 1, _ => doll.BodyTypeSliderChange());
        _add<Button>("Randomize", designer).onClick.AddListener(doll.Randomize);

        // The colour picker panel opens from a swatch and recolours it.
        GameObject pickerPanel = _make("ColorPicker", designer, typeof(RectTransform), typeof(ColorPicker), typeof(ColorSelectionButton));
        ColorPicker picker = pickerPanel.GetComponent<ColorPicker>();
        ColorSelectionButton selection = pickerPanel.GetComponent<ColorSelectionButton>();
        selection.Picker = picker;
        selection.DollUpdater = doll;
        // Each HSV slider writes one component of the picker's hsv and then calls OnColorPicked,
        // so dragging any of the three recolours at once.
        Slider hue = _slider("Hue", pickerPanel.transform, 0, 1, v => { picker.hsv.h = v; selection.OnColorPicked(); });
        Slider saturation = _slider("Saturation", pickerPanel.transform, 0, 1, v => { picker.hsv.s = v; selection.OnColorPicked(); });
        Slider brightness = _slider("Brightness", pickerPanel.transform, 0, 1, v => { picker.hsv.v = v; selection.OnColorPicked(); });
        // The sliders show the colour that the picker opens on.
        picker.onShow = hsv => { hue.SetValueWithoutNotify(hsv.h); saturation.SetValueWithoutNotify(hsv.s); brightness.SetValueWithoutNotify(hsv.v); };
        doll.HairColorSwatch = _swatch("HairColor", designer, pickerPanel, selection);
        doll.EyeColorSwatch = _swatch("EyeColor", designer, pickerPanel, selection);
        doll.SkinColorSwatch = _swatch("SkinColor", designer, pickerPanel, selection);
        doll.CustomColor1Swatch = _swatch("Color1", designer, pickerPanel, selection);
        doll.CustomColor2Swatch = _swatch("Color2", designer, pickerPanel, selection);
        // Done goes to the HairColor swatch's launcher, while every swatch shares this one panel
        // and selection.
        _add<Button>("Done", pickerPanel.transform).onClick.AddListener(doll.HairColorSwatch.GetComponent<LaunchColorPicker>().OnFinished);
        // Hidden only after all its children and listeners are in place.
        pickerPanel.SetActive(false);
        return doll;
    }

    private static List<Sprite> _sprites(params string[] names)
    {
        // ConvertAll keeps the order, so index i of the result is the sprite named names[i].
        return new List<string>(names).ConvertAll(name => _sprite(name));
    }

    private static DollPart _dollPart(string name, DollPart.Gender gender)
    {
        // A parentless root object, whose sprite takes the part's own name, then handed to
        // EngineLoop.MakeAsset.
        DollPart part = _add<DollPart>(name, null);
        part.SpriteRef = _sprite(name);
        part.GenderAssignment = gender;
        EngineLoop.MakeAsset(part.gameObject);
        return part;
    }

    private static Slider _slider(string name, Transform parent, float min, float max, UnityEngine.Events.UnityAction<float> onChange)
    {
        // Min and max are set before the listener is attached, so any clamping of the value while
        // they change calls nothing.
        Slider slider = _add<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        slider.onValueChanged.AddListener(onChange);
        return slider;
    }

    /// <summary>A colour swatch; clicking it opens the colour picker on it.</summary>
    private static Image _swatch(string name, Transform parent, GameObject pickerPanel, ColorSelectionButton selection)
    {
        GameObject swatch = _make(name, parent, typeof(RectTransform), typeof(Image), typeof(Button), typeof(LaunchColorPicker));
        LaunchColorPicker launcher = swatch.GetComponent<LaunchColorPicker>();
        launcher.ColorPickerPanel = pickerPanel;
        launcher.ColorSelectControl = selection;
        launcher.Picker = pickerPanel.GetComponent<ColorPicker>();
        swatch.GetComponent<Button>().onClick.AddListener(launcher.OnSwatchClicked);
        return swatch.GetComponent<Image>();
    }
}
