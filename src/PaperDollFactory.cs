/*
 * Builds a layered pixel-art character portrait in the Preview image from indexed part lists and a
 * five-color palette. Each rebuild in _updateImage copies the Preview's original sprite as a blank
 * canvas. It alpha-blends recolored copies of head, armor, eye, beard, hair, item and hand
 * textures onto it, darkens it with a left-to-right gradient, scales it up by repeating pixels and
 * lays it over a blurred black silhouette. The index fields and colors are the shared state:
 * sliders, swatches, randomizers and ConvertFromSaveData write them and then call _updateImage,
 * which clamps or resets some indices as it reads them. Recoloring uses key colors: fixed pixel
 * positions in each part texture hold the colors that _changeAllColors repaints across the part.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Darkmoor;

public class PaperDollFactory : MonoBehaviour
{
    /// <summary>
    /// Indices into the matching lists below. For hair and beard a negative value means none; for
    /// the two items only -1 does. Armor and eye indices outside their list are reset to 0 during a
    /// build, and head values outside 1..Count-1 show only the base head. MainHandIndex and
    /// OffHandIndex are overwritten on every build from the chosen items, so their inspector values
    /// never reach the image.
    /// </summary>
    [Header("Values")]
    public int ArmorIndex = 2;
    public int EyeIndex = 0;
    public int HairIndex = -1;
    public int MainHandIndex = 0;
    public int OffHandIndex = 3;
    public int HeadIndex = 0;
    public int BodyTypeIndex = 0;
    public int MainItemIndex = 1;
    public int OffItemIndex = -1;
    public int BeardIndex = -1;

    /// <summary>
    /// Shows the built portrait. Its starting sprite becomes the template whose texture size and
    /// rect every build copies.
    /// </summary>
    public Image Preview;
    /// <summary>
    /// Read at the same pixel coordinates as each beard texture and multiplied over the beard's
    /// colors.
    /// </summary>
    public Sprite BeardOverlay;
    public EventSystem eventSys;

    /// <summary>
    /// Key-color positions. Each names a pixel of a part texture whose color marks the pixels that
    /// _changeAllColors repaints with a palette color. _initializeColors also samples the starting
    /// palette from some of them.
    /// </summary>
    Vector2Int _skinTonePos = new Vector2Int(0, 17);
    Vector2Int _hairColorPos = new Vector2Int(1, 17);
    Vector2Int _hairAgePos = new Vector2Int(2, 17);
    Vector2Int _eyeColorPos = new Vector2Int(3, 17);
    Vector2Int _eyeHilightPos = new Vector2Int(4, 17);
    Vector2Int _color1Pos = new Vector2Int(5, 17);
    Vector2Int _color2Pos = new Vector2Int(6, 17);
    Vector2Int _color3Pos = new Vector2Int(7, 17);
    Vector2Int _metal1Pos = new Vector2Int(8, 17);
    Vector2Int _metal2Pos = new Vector2Int(9, 17);
    Vector2Int _metal3Pos = new Vector2Int(10, 17);
    Vector2Int _eyeColor2Pos = new Vector2Int(11, 17);
    Vector2Int _eyeHilight2Pos = new Vector2Int(12, 17);

    /// <summary>
    /// The current palette. Every build repaints the key colors with these, and the swatches below
    /// mirror them.
    /// </summary>
    public Color SkinTone;
    public Color HairColor;
    public Color EyeColor;
    public Color Color1;
    public Color Color2;

    /// <summary>
    /// Part templates. Builds read them only through instantiated copies, so recoloring never
    /// alters the assets. The hand lists are indexed by pose: 0 straight, 1 raised, 2 lowered.
    /// </summary>
    [Header("Components")]
    public List<Sprite> ArmorList;
    /// <summary>
    /// DollPart entries carry a sprite plus gender and hand-pose tags. The names used for saving
    /// are their GameObject names.
    /// </summary>
    public List<DollPart> EyeList;
    public List<Sprite> HairList;
    public List<Sprite> MainHandList;
    public List<Sprite> OffHandList;
    public List<DollPart> HeadList;
    public List<DollPart> MainItemList;
    public List<DollPart> OffItemList;
    public List<Sprite> BeardList;


    /// <summary>
    /// Slider values are rounded to part indices. Their maxValue is set from the list sizes, while
    /// their minValue is used as configured.
    /// </summary>
    [Header("Selectors")]
    public Slider HairSlider;
    public Slider EyeSlider;
    public Slider HeadSlider;
    public Slider BeardSlider;
    public Slider BodyTypeSlider;

    /// <summary>
    /// The Image colors double as color inputs: UpdateSwatches reads them back into the palette.
    /// </summary>
    [Header("Swatches")]
    public Image HairColorSwatch;
    public Image EyeColorSwatch;
    public Image SkinColorSwatch;
    public Image CustomColor1Swatch;
    public Image CustomColor2Swatch;

    // tracks whether we've switched it to the procedural rect or not yet
    Sprite _sourceSprite;

    /// <summary>
    /// Randomize overwrites every palette color that _initializeColors sampled and performs the
    /// first build. _initializeSliders then fits the slider ranges to the part lists.
    /// </summary>
    void Start()
    {
        _initializeColors();

        Randomize();
        _initializeSliders();
    }

    void Update()
    {

    }

    /// <summary>
    /// Returns an independent sprite over a texture copy, so the copy can be drawn on or destroyed
    /// without touching the source. The new sprite gets a centered pivot rather than the source's
    /// own pivot.
    /// </summary>
    public static Sprite CopySprite(Sprite source)
    {
        Texture2D copiedTexture = Object.Instantiate(source.texture);
        Sprite copy = CreateSprite(copiedTexture, source);
        copy.name = source.name;
        return copy;
    }


    /// <summary>
    /// Only the rect is taken from model, and Sprite.Create requires that rect to fit inside
    /// texture.
    /// </summary>
    public static Sprite CreateSprite(Texture2D texture, Sprite model)
    {
        Vector2 centeredPivot = new Vector2(0.5f, 0.5f);

        return Sprite.Create(texture, model.rect, centeredPivot);
    }

    /// <summary>
    /// Slider callbacks: each rounds the slider's float value to the nearest index and rebuilds.
    /// Range checks happen later, in the matching _apply step.
    /// </summary>
    public void HairSliderChange()
    {
        HairIndex = Mathf.RoundToInt(HairSlider.value);
        _updateImage();
    }
    public void EyeSliderChange()
    {
        EyeIndex = Mathf.RoundToInt(EyeSlider.value);
        _updateImage();
    }
    public void HeadSliderChange()
    {
        HeadIndex = Mathf.RoundToInt(HeadSlider.value);
        _updateImage();
    }
    public void BeardSliderChange()
    {
        BeardIndex = Mathf.RoundToInt(BeardSlider.value);
        _updateImage();
    }
    public void BodyTypeSliderChange()
    {
        BodyTypeIndex = Mathf.RoundToInt(BodyTypeSlider.value);
        _updateImage();
    }
    /// <summary>
    /// A Dice.Instance.Roll(1, 6) result above 3 takes the female path, which forces the minimum
    /// beard and the maximum body type. Otherwise the male path randomizes the beard and takes the
    /// minimum body type. Both paths rebuild the image.
    /// </summary>
    public void Randomize()
    {
        if (Dice.Instance.Roll(1, 6) > 3)
        {
            _randomizeFemale();
        }
        else
        {
            _randomizeMale();
        }

        // Clears the EventSystem's current selection so no control stays selected after
        // randomizing.
        eventSys.SetSelectedGameObject(null);
    }
    /// <summary>
    /// The opposite direction from the randomizers: here the swatch Image colors are the source,
    /// copied into the palette before the rebuild.
    /// </summary>
    public void UpdateSwatches()
    {
        HairColor = HairColorSwatch.color;
        EyeColor = EyeColorSwatch.color;
        SkinTone = SkinColorSwatch.color;
        Color1 = CustomColor1Swatch.color;
        Color2 = CustomColor2Swatch.color;
        _updateImage();
    }

    /// <summary>
    /// Parts are stored by name and looked up by name on load, so the list order can change between
    /// saves. Eyes fall back to the first entry's name when the index is invalid. Hair, face and
    /// beard store an empty string, which loads back as -1 unless some part has that name. Item
    /// indices are not saved; they come from the inventory on load.
    /// </summary>
    public CharacterTokenSaveData ConvertToSaveData()
    {
        return new CharacterTokenSaveData() {
            Eyes = EyeIndex < 0 || EyeIndex >= EyeList.Count ? EyeList[0].name : EyeList[EyeIndex].name,
            Hair = HairIndex < 0 || HairIndex >= HairList.Count ? "" : HairList[HairIndex].name,
            Face = HeadIndex < 0 || HeadIndex >= HeadList.Count ? "" : HeadList[HeadIndex].name,
            Beard = BeardIndex < 0 || BeardIndex >= BeardList.Count ? "" : BeardList[BeardIndex].name,
            BodyType = BodyTypeIndex,
            SkinTone = SkinTone,
            HairColor = HairColor,
            EyeColor = EyeColor,
            Color1 = Color1,
            Color2 = Color2
        };
    }

    /// <summary>
    /// Restores names and colors, takes armor and items from the inventory's DollSprite attributes,
    /// rebuilds, and returns a sprite over a copy of the result. The copy matters because the next
    /// build destroys the Preview's current sprite and texture. BodyType is not range-checked; any
    /// nonzero value selects the alternate arms.
    /// </summary>
    public Sprite ConvertFromSaveData(CharacterTokenSaveData data, Inventory pack)
    {
        EyeIndex = _getIndexByNameFromList(EyeList, data.Eyes);
        HairIndex = _getIndexByNameFromList(HairList, data.Hair);
        HeadIndex = _getIndexByNameFromList(HeadList, data.Face);
        BeardIndex = _getIndexByNameFromList(BeardList, data.Beard);
        BodyTypeIndex = data.BodyType;
        SkinTone = data.SkinTone;
        HairColor = data.HairColor;
        EyeColor = data.EyeColor;
        Color1 = data.Color1;
        Color2 = data.Color2;
        // Armor uses the Sprite overload, where an empty slot gives -1, later reset to the first
        // armor. Items use the DollPart overload, where an empty slot or unmatched name gives -1
        // and the item is left out.
        ArmorIndex = _getSpriteIndex(ArmorList, pack.ArmorSlot);
        MainItemIndex = _getSpriteIndex(MainItemList, pack.MainHandSlot);
        OffItemIndex = _getSpriteIndex(OffItemList, pack.OffHandSlot);

        _updateImage();
        return CreateSprite(Object.Instantiate(Preview.sprite.texture), Preview.sprite);
    }

    /// <summary>
    /// Linear search for the first entry with this exact name, or -1 when absent. The hair and
    /// beard steps treat -1 as none, the eye step resets it to 0, and the head step shows only the
    /// base head.
    /// </summary>
    private int _getIndexByNameFromList(List<Sprite> spriteList, string name)
    {
        for (int i = 0; i < spriteList.Count; i++)
        {
            if (spriteList[i].name == name)
            {
                return i;
            }
        }

        return -1;
    }
    /// <summary>
    /// Matches against the GameObject name, the same name ConvertToSaveData writes through the
    /// component's name.
    /// </summary>
    private int _getIndexByNameFromList(List<DollPart> partList, string name)
    {
        for (int i = 0; i < partList.Count; i++)
        {
            if (partList[i].gameObject.name == name)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Samples the starting palette from key-color pixels of particular templates: skin from the
    /// first head, hair from the second hair sprite, eyes from the first eye part, and both custom
    /// colors from the first armor. This needs HairList to hold at least two entries and the
    /// textures to be CPU-readable for GetPixel.
    /// </summary>
    private void _initializeColors()
    {
        SkinTone = HeadList[0].SpriteRef.texture.GetPixel(_skinTonePos.x, _skinTonePos.y);
        HairColor = HairList[1].texture.GetPixel(_hairColorPos.x, _hairColorPos.y);
        EyeColor = EyeList[0].SpriteRef.texture.GetPixel(_eyeColorPos.x, _eyeColorPos.y);

        Color1 = ArmorList[0].texture.GetPixel(_color1Pos.x, _color1Pos.y);
        Color2 = ArmorList[0].texture.GetPixel(_color2Pos.x, _color2Pos.y);

        HairColorSwatch.color = HairColor;
        EyeColorSwatch.color = EyeColor;
        SkinColorSwatch.color = SkinTone;
        CustomColor1Swatch.color = Color1;
        CustomColor2Swatch.color = Color2;
    }
    /// <summary>
    /// Each maximum is the last valid index of its list. The minimums and the body type slider keep
    /// their configured settings.
    /// </summary>
    private void _initializeSliders()
    {
        HairSlider.value = HairIndex;
        EyeSlider.value = EyeIndex;
        HeadSlider.value = HeadIndex;
        BeardSlider.value = BeardIndex;

        HairSlider.maxValue = HairList.Count - 1;
        EyeSlider.maxValue = EyeList.Count - 1;
        HeadSlider.maxValue = HeadList.Count - 1;
        BeardSlider.maxValue = BeardList.Count - 1;
    }

    /// <summary>
    /// Main method for managing image construction 
    /// </summary>
    private void _updateImage()
    {
        // ReferenceEquals tests for a real null reference rather than Unity's destroyed-object
        // equality. The template is therefore captured once, on the first build, before any
        // generated sprite replaces it.
        if (ReferenceEquals(_sourceSprite, null))
        {
            _sourceSprite = Preview.sprite;
        }

        // Every build starts from a fresh copy of the template, so layers from an earlier build
        // never carry over.
        Sprite copiedSprite = CopySprite(_sourceSprite);
        // The last build is released with its texture, but never the template it was copied from.
        if (Preview.sprite != _sourceSprite)
        {
            Destroy(Preview.sprite.texture);
            Destroy(Preview.sprite);
        }
        Preview.sprite = copiedSprite;

        // Layer order is paint order, because each _applyTexture blends over what is already
        // there: the base head first, hair over beard, hands last. Items must come before hands
        // because _applyItems sets the hand indices that _applyHands reads. Body type fixes arm
        // pixels after hair and before items.
        _clearTexture(Preview.sprite.texture);
        _applyHead(Preview.sprite.texture);
        _applyArmor(Preview.sprite.texture);
        _applyEyes(Preview.sprite.texture);
        _applyBeard(Preview.sprite.texture);
        _applyHair(Preview.sprite.texture);
        _applyBodyType(Preview.sprite.texture);
        _applyItems(Preview.sprite.texture);
        _applyHands(Preview.sprite.texture);

        Color lightColor = Color.white;
        float shade = 0.25f;
        Color darkColor = new Color(shade, shade, shade);
        // The gradient starts at the dark grey and ends at white, so the shading runs from 0.25 at
        // column 0 up toward 1.0 at the right edge.
        _addShading(Preview.sprite.texture, darkColor, lightColor);

        // A scale of 4 makes a 32-pixel-wide template 128 pixels wide.
        Sprite resized = _resize(Preview.sprite.texture, _sourceSprite, 4);
        // The unscaled build is needed only as the resize input, so it is destroyed here.
        // Likewise, resized is dropped once the shadowed sprite exists, leaving only withShadow
        // until the next build.
        Destroy(copiedSprite.texture);
        Destroy(copiedSprite);
        Preview.sprite = resized;

        // Passing the resized sprite as the model gives the shadowed sprite the scaled rect.
        Sprite withShadow = _applyShadow(Preview.sprite.texture, Preview.sprite, Color.black);
        Destroy(resized.texture);
        Destroy(resized);
        Preview.sprite = withShadow;


        _displayConstructedImage();
    }

    /// <summary>
    /// Clears the image to full transparency.
    /// </summary>
    private void _clearTexture(Texture2D image)
    {
        // Walks every pixel including the border, unlike _applyTexture and _changeColor.
        for (int i = 0; i < image.width; i++)
        {
            for (int j = 0; j < image.height; j++)
            {
                image.SetPixel(i, j, Color.clear);
            }
        }
    }

    /// <summary>
    /// Applies the Armor to the source image.
    /// </summary>
    /// <param name="destination">Image.</param>
    private void _applyArmor(Texture2D destination)
    {
        // Armor is never optional: an out-of-range index, including -1 from an empty armor slot,
        // falls back to the first armor.
        if (ArmorIndex >= ArmorList.Count)
        {
            ArmorIndex = 0;
        }
        if (ArmorIndex < 0)
        {
            ArmorIndex = 0;
        }

        // Blends a recolored throwaway copy rather than the template, then destroys the copy. The
        // other layer steps follow the same pattern.
        Texture2D applyParts = Object.Instantiate(ArmorList[ArmorIndex].texture);
        _changeAllColors(applyParts);

        _applyTexture(destination, applyParts);
        Destroy(applyParts);
    }

    /// <summary>
    /// Applies the head to the specified Image.
    /// </summary>
    /// <param name="destination">Image.</param>
    private void _applyHead(Texture2D destination)
    {
        // The first head is always drawn as the bare base that the other heads are layered onto.
        Texture2D skin = Object.Instantiate(HeadList[0].SpriteRef.texture);
        _changeAllColors(skin);

        _applyTexture(destination, skin);
        Destroy(skin);

        // Index 0 (already drawn) and any out-of-range value add nothing more. HeadIndex itself is
        // left unchanged.
        if (HeadIndex >= HeadList.Count)
        {
            return;
        }
        if (HeadIndex <= 0)
        {
            return;
        }

        Texture2D applyParts = Object.Instantiate(HeadList[HeadIndex].SpriteRef.texture);
        _changeAllColors(applyParts);

        _applyTexture(destination, applyParts);
        Destroy(applyParts);
    }

    /// <summary>
    /// Applies the eyes to the source Image.
    /// </summary>
    /// <param name="destination">Image.</param>
    private void _applyEyes(Texture2D destination)
    {
        // Eyes are always drawn. An invalid index becomes 0 and stays 0 in the field.
        if (EyeIndex >= EyeList.Count)
        {
            EyeIndex = 0;
        }
        if (EyeIndex < 0)
        {
            EyeIndex = 0;
        }

        Texture2D applyParts = Object.Instantiate(EyeList[EyeIndex].SpriteRef.texture);
        _changeAllColors(applyParts);

        _applyTexture(destination, applyParts);
        Destroy(applyParts);
    }

    private void _applyBeard(Texture2D destination)
    {
        // A too-large beard index is stored back as -1, so it is remembered as no beard.
        if (BeardIndex >= BeardList.Count)
        {
            BeardIndex = -1;
        }
        if (BeardIndex < 0)
        {
            return;
        }

        // Hair indices in this list suppress the beard. BeardIndex keeps its value, so the beard
        // reappears once another hair is chosen.
        List<int> beardlessHairIndexList = new List<int>()
        {
            0,
        };
        if(beardlessHairIndexList.Contains(HairIndex))
        {
            return;
        }

        Texture2D applyParts = Object.Instantiate(BeardList[BeardIndex].texture);
        _changeAllColors(applyParts);

        // Shading is applied to the recolored copy before blending, so it darkens the chosen hair
        // color rather than the key color.
        _applyBeardOverlay(applyParts);
        _applyTexture(destination, applyParts);
        Destroy(applyParts);
    }

    /// <summary>
    /// Multiplies each beard pixel that has any alpha by the overlay's color at the same
    /// coordinates and makes it fully opaque; fully transparent pixels are skipped. Example: beard
    /// (0.6, 0.4, 0.2) under an overlay grey of 0.5 becomes (0.3, 0.2, 0.1, 1).
    /// </summary>
    private void _applyBeardOverlay(Texture2D destination)
    {
        for (int i = 0; i < destination.width; i++)
        {
            for (int j = 0; j < destination.height; j++)
            {
                Color overlay = BeardOverlay.texture.GetPixel(i, j);
                Color pixel = destination.GetPixel(i, j);
                if (pixel.a == 0)
                {
                    continue;
                }

                Color newPixel = new Color(
                    pixel.r * overlay.r,
                    pixel.g * overlay.g,
                    pixel.b * overlay.b,
                    1f
                );
                destination.SetPixel(i, j, newPixel);
            }
        }
    }

    /// <summary>
    /// Applies the Hair to the specified image.
    /// </summary>
    /// <param name="destination">Image.</param>
    private void _applyHair(Texture2D destination)
    {
        // Indices above the list wrap to the first hair and are stored back. A negative index
        // draws no hair layer. Hair 0 is also the index that suppresses beards.
        if (HairIndex >= HairList.Count)
        {
            HairIndex = 0;
        }
        if (HairIndex < 0)
        {
            return;
        }

        Texture2D applyParts = Object.Instantiate(HairList[HairIndex].texture);
        _changeAllColors(applyParts);

        _applyTexture(destination, applyParts);
        Destroy(applyParts);
    }

    /// <summary>
    /// Any nonzero body type copies six arm and hand pixels one column inward from their outer
    /// neighbor, at (13,9), (5,9), (4,6), (4,5), (13,6) and (13,5) in unscaled template
    /// coordinates. For example, (13,9) takes the color of (14,9). The copy reads the composite so
    /// far, so hair and lower layers are included and items and hands drawn later are not.
    /// </summary>
    private void _applyBodyType(Texture2D destination)
    {
        if (BodyTypeIndex == 0)
        {
            return;
        }

        Vector2Int badArmPos = new Vector2Int(13, 9);
        Vector2Int goodArmPos = new Vector2Int(14, 9);

        Color pixel = destination.GetPixel(goodArmPos.x, goodArmPos.y);
        destination.SetPixel(badArmPos.x, badArmPos.y, pixel);

        // Left arm
        badArmPos = new Vector2Int(5, 9);
        goodArmPos = new Vector2Int(4, 9);

        pixel = destination.GetPixel(goodArmPos.x, goodArmPos.y);
        destination.SetPixel(badArmPos.x, badArmPos.y, pixel);
        // ----

        // Left Hand lower
        badArmPos = new Vector2Int(4, 6);
        goodArmPos = new Vector2Int(3, 6);

        pixel = destination.GetPixel(goodArmPos.x, goodArmPos.y);
        destination.SetPixel(badArmPos.x, badArmPos.y, pixel);

        // Left Hand upper
        badArmPos = new Vector2Int(4, 5);
        goodArmPos = new Vector2Int(3, 5);

        pixel = destination.GetPixel(goodArmPos.x, goodArmPos.y);
        destination.SetPixel(badArmPos.x, badArmPos.y, pixel);
        // ----

        // Right Hand lower
        badArmPos = new Vector2Int(13, 6);
        goodArmPos = new Vector2Int(14, 6);

        pixel = destination.GetPixel(goodArmPos.x, goodArmPos.y);
        destination.SetPixel(badArmPos.x, badArmPos.y, pixel);

        // Right Hand upper
        badArmPos = new Vector2Int(13, 5);
        goodArmPos = new Vector2Int(14, 5);

        pixel = destination.GetPixel(goodArmPos.x, goodArmPos.y);
        destination.SetPixel(badArmPos.x, badArmPos.y, pixel);
    }

    /// <summary>
    /// Hand indices are not range-checked: -1 skips a hand, and any other value must be valid for
    /// its list. Hands are drawn last so they sit over items.
    /// </summary>
    private void _applyHands(Texture2D destination)
    {
        if (MainHandIndex != -1)
        {
            Texture2D applyParts = Object.Instantiate(MainHandList[MainHandIndex].texture);
            _changeAllColors(applyParts);

            _applyTexture(destination, applyParts);
            Destroy(applyParts);
        }
        if (OffHandIndex != -1)
        {
            Texture2D applyParts = Object.Instantiate(OffHandList[OffHandIndex].texture);
            _changeAllColors(applyParts);

            _applyTexture(destination, applyParts);
            Destroy(applyParts);
        }
    }
    /// <summary>
    /// Besides drawing items, this sets the hand poses. No item means the straight pose 0;
    /// otherwise the pose comes from the item's tag. Only -1 means no item, and other indices must
    /// be valid for their list.
    /// </summary>
    private void _applyItems(Texture2D destination)
    {
        if (MainItemIndex == -1)
        {
            MainHandIndex = 0;
        }
        else
        {
            Texture2D applyParts = Object.Instantiate(MainItemList[MainItemIndex].SpriteRef.texture);
            _changeAllColors(applyParts);

            _applyTexture(destination, applyParts);
            Destroy(applyParts);
            MainHandIndex = _getMainHandIndex(MainItemIndex);
        }

        if (OffItemIndex == -1)
        {
            OffHandIndex = 0;
        }
        else
        {
            Texture2D applyParts = Object.Instantiate(OffItemList[OffItemIndex].SpriteRef.texture);
            _changeAllColors(applyParts);

            _applyTexture(destination, applyParts);
            Destroy(applyParts);
            OffHandIndex = _getOffHandIndex(OffItemIndex);
        }
    }

    /// <summary>
    /// Maps the item's MainHand tag to a hand list index: High gives 1, Low gives 2, Missing gives
    /// -1 (no hand drawn), and anything else gives 0.
    /// </summary>
    private int _getMainHandIndex(int itemIndex)
    {
        int missingIndex = -1;
        int straightIndex = 0;
        int raisedIndex = 1;
        int loweredIndex = 2;

        DollPart selectedPart = MainItemList[itemIndex];
        if (selectedPart.MainHand == DollPart.HandPosition.High)
        {
            return raisedIndex;
        }
        if (selectedPart.MainHand == DollPart.HandPosition.Low)
        {
            return loweredIndex;
        }
        if (selectedPart.MainHand == DollPart.HandPosition.Missing)
        {
            return missingIndex;
        }
        return straightIndex;
    }
    /// <summary>
    /// Same mapping as _getMainHandIndex, read from the off-hand item's OffHand tag.
    /// </summary>
    private int _getOffHandIndex(int itemIndex)
    {
        int missingIndex = -1;
        int straightIndex = 0;
        int raisedIndex = 1;
        int loweredIndex = 2;

        DollPart selectedPart = OffItemList[itemIndex];
        if (selectedPart.OffHand == DollPart.HandPosition.High)
        {
            return raisedIndex;
        }
        if (selectedPart.OffHand == DollPart.HandPosition.Low)
        {
            return loweredIndex;
        }
        if (selectedPart.OffHand == DollPart.HandPosition.Missing)
        {
            return missingIndex;
        }
        return straightIndex;
    }

    private void _displayConstructedImage()
    {
        Preview.sprite.name = "GeneratedSprite";
        Preview.sprite.texture.name = "GeneratedTexture";
        // Until this call, every SetPixel in the build changed only the CPU-side pixels, which
        // GetPixel reads directly. Apply uploads the final texture so the Image shows it.
        Preview.sprite.texture.Apply();
    }


    /// <summary>
    /// Shows the overlay using its alpha/transparency.
    /// </summary>
    /// <param name="destination">Image to modify.</param>
    /// <param name="overlay">Image to use for overlay.</param>
    private void _applyTexture(Texture2D destination, Texture2D overlay)
    {
        // Standard over blend inside a one-pixel border: color moves toward the overlay by its
        // alpha, and the higher alpha wins. Example: base (1, 0, 0, 1) under overlay (0, 0, 1,
        // 0.5) gives (0.5, 0, 0.5, 1). The overlay is read at the same coordinates, and the
        // outermost ring of the destination is never written.
        for (int i = 1; i < destination.width - 1;  i++)
        {
            for (int j = 1; j < destination.height - 1; j++)
            {
                Color overPixel = overlay.GetPixel(i, j);
                Color basePixel = destination.GetPixel(i, j);
                float overlayAlpha = overPixel.a;
                Color mixedPixel = new Color(
                    ((1 - overlayAlpha) * basePixel.r) + (overlayAlpha * overPixel.r),
                    ((1 - overlayAlpha) * basePixel.g) + (overlayAlpha * overPixel.g),
                    ((1 - overlayAlpha) * basePixel.b) + (overlayAlpha * overPixel.b),
                    Mathf.Max(overPixel.a, basePixel.a));
                destination.SetPixel(i, j, mixedPixel);
            }
        }
    }


    #region Shading
    /// <summary>
    /// Adds a shader to the specified image.
    /// </summary>
    private void _addShading(Texture2D destination, Color startColor, Color endColor)
    {
        // _alphaMask keeps the gradient's colors only where the build has some alpha, so
        // multiplying leaves transparent pixels transparent. With the grey and white passed from
        // _updateImage the gradient's alpha is 1, so the doll's alpha is unchanged. Example on a
        // 32-wide texture: column 16 gets 0.25 + 16 × 0.75 / 32 = 0.625, so its colors drop to
        // 62.5%.
        Texture2D background = _horizontalGradient(startColor, endColor, false);
        Texture2D shader = _alphaMask(Preview.sprite.texture, background);

        _multiplyLayerMerge(destination, shader);
        Destroy(background);
        Destroy(shader);
    }

    /// <summary>
    /// Builds a left-to-right ramp the size of the current build. Per channel, column i is start
    /// plus i × |end − start| / width, moving toward end, so the last column stops one step short
    /// of endColor. isReversed only swaps the two colors.
    /// </summary>
    private Texture2D _horizontalGradient(Color startColor, Color endColor, bool isReversed = false)
    {
        if (isReversed)
        {
            return _horizontalGradient(endColor, startColor, false);
        }


        Texture2D source = Object.Instantiate(Preview.sprite.texture);

        Color gradientSpan = new Color(
            Mathf.Abs(startColor.r - endColor.r),
            Mathf.Abs(startColor.g - endColor.g),
            Mathf.Abs(startColor.b - endColor.b),
            Mathf.Abs(startColor.a - endColor.a)
        );
        Color gradientStep = new Color(
            gradientSpan.r / source.width,
            gradientSpan.g / source.width,
            gradientSpan.b / source.width,
            gradientSpan.a / source.width
        );

        for (int i = 0; i < source.width; i++)
        {
            for (int j = 0; j < source.height; j++)
            {
                float dist = i;
                float diffR = dist * gradientStep.r;
                float diffG = dist * gradientStep.g;
                float diffB = dist * gradientStep.b;
                float diffA = dist * gradientStep.a;

                diffR = startColor.r > endColor.r ? -diffR : diffR;
                diffG = startColor.g > endColor.g ? -diffG : diffG;
                diffB = startColor.b > endColor.b ? -diffB : diffB;
                diffA = startColor.a > endColor.a ? -diffA : diffA;

                Color newPixel = new Color(
                    startColor.r + diffR,
                    startColor.g + diffG,
                    startColor.b + diffB,
                    startColor.a + diffA);

                source.SetPixel(i, j, newPixel);

            }
        }

        return source;
    }

    /// <summary>
    /// Starts from a copy of the current build and copies colorSource over it wherever alphaMask's
    /// alpha exceeds threshold, or, when inverted, wherever it does not. Elsewhere the build's own
    /// pixels remain. The loop runs over colorSource's size, so the textures are expected to match.
    /// </summary>
    private Texture2D _alphaMask(Texture2D alphaMask, Texture2D colorSource, float threshold = 0, bool isInverted = false)
    {
        Texture2D mask = Object.Instantiate(Preview.sprite.texture);

        for (int i = 0; i < colorSource.width; i++)
        {
            for (int j = 0; j < colorSource.height; j++)
            {
                float alphaValue = alphaMask.GetPixel(i, j).a;
                if (alphaValue <= threshold && !isInverted)
                {
                    continue;
                }
                if (alphaValue > threshold && isInverted)
                {
                    continue;
                }

                Color newPixel = colorSource.GetPixel(i, j);
                mask.SetPixel(i, j, newPixel);
            }
        }

        return mask;
    }

    /// <summary>
    /// Per-channel product with alpha included, so a multiplier of (1, 1, 1, 1) leaves a pixel
    /// unchanged.
    /// </summary>
    private void _multiplyLayerMerge(Texture2D destination, Texture2D multiplier)
    {
        for (int i = 0; i < destination.width; i++)
        {
            for (int j = 0; j < destination.height; j++)
            {
                Color destPixel = destination.GetPixel(i, j);
                Color multiPixel = multiplier.GetPixel(i, j);

                Color newPixel = destPixel * multiPixel;
                destination.SetPixel(i, j, newPixel);
            }
        }
    }
    #endregion

    #region Shadowing
    /// <summary>
    /// The output size comes from the reference sprite's texture rather than sourceTex. The rect
    /// keeps the reference's x and y with the scaled size, and the new texture takes the template's
    /// filter mode. Pixels are filled by nearest-neighbor copying.
    /// </summary>
    private Sprite _resize(Texture2D sourceTex, Sprite refSprite, float scale)
    {
        int newWidth = Mathf.RoundToInt(refSprite.texture.width * scale);
        int newHeight = Mathf.RoundToInt(refSprite.texture.height * scale);

        Texture2D newTex = new Texture2D(newWidth, newHeight);
        newTex.filterMode = refSprite.texture.filterMode;
        Rect newRect = new Rect(refSprite.rect.x, refSprite.rect.y, newWidth, newHeight);
        _copyPixels(sourceTex, newTex);

        return Sprite.Create(newTex, newRect, new Vector2(0.5f, 0.5f));
    }

    private void _copyPixels(Texture2D source, Texture2D destination)
    {
        // Example with scale 4: destination column 9 reads source column floor(9 / 4) = 2, so each
        // source pixel fills a 4×4 block.
        Vector2 scaleFactor = new Vector2(
            (float)destination.width / source.width,
            (float)destination.height / source.height);

        for (int i = 0; i < destination.width; i++)
        {
            int srcX = Mathf.FloorToInt(i / scaleFactor.x);
            for (int j = 0; j < destination.height; j++)
            {
                int srcY = Mathf.FloorToInt(j / scaleFactor.y);

                Color newPixel = source.GetPixel(srcX, srcY);
                destination.SetPixel(i, j, newPixel);
            }
        }
    }

    /// <summary>
    /// The silhouette of the doll's opaque pixels is blurred outward into a soft halo, then the
    /// doll is blended over it. The shadow texture becomes the returned sprite's texture with
    /// spriteBp's rect, while destination stays with the caller, which destroys it.
    /// </summary>
    private Sprite _applyShadow(Texture2D destination, Sprite spriteBp,  Color shadowColor)
    {
        Texture2D shadow = _createSilhouette(destination, shadowColor);
        _blur(shadow, 5);
        _applyTexture(shadow, destination);
        return CreateSprite(shadow, spriteBp);
    }

    /// <summary>
    /// Starts from a cleared copy so the result matches the source's size. With the default
    /// tolerance of 1, only fully opaque pixels are filled, so semi-transparent edges cast no
    /// shadow.
    /// </summary>
    private Texture2D _createSilhouette(Texture2D source, Color fillColor, float tolerance = 1)
    {
        Texture2D canvas = Object.Instantiate(source);
        _clearTexture(canvas);
        for (int i = 0; i < canvas.width; i++)
        {
            for (int j = 0; j < canvas.height; j++)
            {
                if (source.GetPixel(i, j).a >= tolerance)
                {
                    canvas.SetPixel(i, j, fillColor);
                }
            }
        }

        return canvas;
    }

    /// <summary>
    /// Each pass averages from a snapshot of the canvas, so values written during a pass never feed
    /// into that same pass. Recursion runs one pass per level until passes reaches 0.
    /// </summary>
    private void _blur(Texture2D canvas, int passes)
    {
        if (passes <= 0)
        {
            return;
        }


        Texture2D baseImage = Object.Instantiate(canvas);
        for (int i = 0; i < canvas.width; i++)
        {
            for (int j = 0; j < canvas.height; j++)
            {
                Vector2Int originCoords = new Vector2Int(i, j);
                // Example: a pixel that is opaque black itself, with four of its eight neighbors
                // opaque black, gets alpha (2 + 4) / 10 = 0.6, because the center is counted
                // twice.
                List<Color> colorSet = _getSurroundingPixels(baseImage, originCoords);
                Color averageColor = _getAverageColor(colorSet);
                canvas.SetPixel(i, j, averageColor);
            }
        }
        Destroy(baseImage);


        _blur(canvas, passes - 1);
    }

    /// <summary>
    /// Returns ten colors: the center once up front and again inside the 3×3 loop, so the center
    /// weighs 2/10 in the average. Coordinates past the edge are clamped or repeated by GetPixel
    /// according to the texture's wrap mode.
    /// </summary>
    private List<Color> _getSurroundingPixels(Texture2D source, Vector2Int coords)
    {
        List<Color> colorSet = new List<Color>();

        // First add itself
        colorSet.Add(source.GetPixel(coords.x, coords.y));

        // Then add surrounding pixels
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                Vector2Int newCoords = new Vector2Int(
                    coords.x + i,
                    coords.y + j);
                Color newColor = source.GetPixel(newCoords.x, newCoords.y);
                colorSet.Add(newColor);
            }
        }

        return colorSet;
    }

    /// <summary>
    /// Channels are summed into reordered Vector4 slots (red in w, green in x, blue in y, alpha in
    /// z) and read back from the same slots, so the mapping stays consistent. An empty list would
    /// divide by zero; the callers here always pass ten colors.
    /// </summary>
    private Color _getAverageColor(List<Color> setList)
    {
        Vector4 sum = Vector4.zero;
        for (int i = 0; i < setList.Count; i++)
        {
            sum.w += setList[i].r;
            sum.x += setList[i].g;
            sum.y += setList[i].b;
            sum.z += setList[i].a;
        }

        return new Color(
            sum.w / setList.Count,
            sum.x / setList.Count,
            sum.y / setList.Count,
            sum.z / setList.Count
        );
    }
    #endregion

    #region Colors
    /// <summary>
    /// Changes the color of the specified image with the new one specificed using the old for the reference.
    /// </summary>
    private void _changeColor(Texture2D destination, Vector2Int replacementPosition, Color newColor)
    {
        // The key color is read from the canvas itself. A transparent key pixel means this part
        // does not use the key, and nothing changes. Otherwise every interior pixel equal to the
        // key, alpha included, takes newColor, and the one-pixel border is skipped.
        Color replacementColor = destination.GetPixel(replacementPosition.x, replacementPosition.y);
        if (replacementColor.a == 0)
        {
            return;
        }

        for (int i = 1; i < destination.width - 1; i++)
        {
            for (int j = 1; j < destination.height - 1; j++)
            {
                if (destination.GetPixel(i, j) != replacementColor)
                {
                    continue;
                }

                // Note: this may accidentally pick up things we'd rather not
                destination.SetPixel(i, j, newColor);
            }
        }
    }

    /// <summary>
    /// Gets a highlighted version of a color.
    /// </summary>
    /// <returns>Highlighted color.</returns>
    private Color _getHilightColor(Color baseColor, float tint)
    {
        // Adds tint to each channel with alpha 1 and no clamping here. For example, (0.2, 0.5,
        // 0.8) with 0.4375 gives (0.6375, 0.9375, 1.2375).
        return new Color(
            baseColor.r + tint,
            baseColor.g + tint,
            baseColor.b + tint
        );
    }

    /// <summary>
    /// Changes all Colors of a specific image based on the preset special colors.
    /// </summary>
    /// <param name="canvas">Image to Colorify.</param>
    private void _changeAllColors(Texture2D canvas)
    {
        // Order matters: each key is read from the canvas when its call runs. If an earlier
        // replacement color equals a later key color, those pixels are repainted again by the
        // later call. Hair-age pixels end up in the plain hair color, because _getHairAgeColor
        // returns its input.
        _changeColor(canvas, _color1Pos, Color1);
        _changeColor(canvas, _color2Pos, Color2);
        _changeColor(canvas, _eyeColorPos, EyeColor);

        Color eyeHilightColor = _getHilightColor(EyeColor, 0.4375f);
        _changeColor(canvas, _eyeHilightPos, eyeHilightColor);

        Color hairAgeColor = _getHairAgeColor(HairColor);
        _changeColor(canvas, _hairAgePos, hairAgeColor);

        _changeColor(canvas, _hairColorPos, HairColor);

        _changeColor(canvas, _skinTonePos, SkinTone);

        // Optional dwarf eyes
        Color optionalEyeAltColor = new Color(EyeColor.g, EyeColor.b, EyeColor.r);
        Color optionalEyeHilightColor = _getHilightColor(optionalEyeAltColor, 0.4375f);
        _changeColor(canvas, _eyeColor2Pos, optionalEyeAltColor);
        _changeColor(canvas, _eyeHilight2Pos, optionalEyeHilightColor);
    }

    private Color _getHairAgeColor(Color baseColor)
    {
        return baseColor;
    }

    /// <summary>
    /// Red lies in [0.55, 1], green is red times a factor in [0.5, 0.9], and blue is green times a
    /// factor in [0.5, 0.9], so red ≥ green ≥ blue. Example: red 0.8 with factors 0.75 and 0.5
    /// gives (0.8, 0.6, 0.3).
    /// </summary>
    private Color _pickReasonableRandomSkinTone()
    {
        float redVal = UnityEngine.Random.Range(.55f, 1f);

        float greenVariation = UnityEngine.Random.Range(0.5f, 0.9f);
        float blueVariation = UnityEngine.Random.Range(0.5f, 0.9f);

        float greenVal = redVal * greenVariation;
        float blueVal = greenVal * blueVariation;

        return new Color(
            redVal,
            greenVal,
            blueVal
        );
    }

    /// <summary>
    /// Red anywhere in [0, 1] sets the brightness, green is red times [0.5, 0.9], and blue is green
    /// times [0, 0.25], so blue is at most 0.225 of red. Red near 0 gives near black.
    /// </summary>
    private Color _pickReasonableRandomHairColor()
    {
        // brown with alternates of ginger and blonde or black
        float redVal = UnityEngine.Random.value;
        float greenVariation = UnityEngine.Random.Range(0.5f, 0.9f);
        float blueVariation = UnityEngine.Random.Range(0.0f, 0.25f);

        float greenVal = redVal * greenVariation;
        float blueVal = greenVal * blueVariation;

        return new Color(
            redVal,
            greenVal,
            blueVal
        );
    }
    #endregion

    #region Randomizers
    /// <summary>
    /// Picks eyes and heads only among male or untagged parts, hair and beard across each slider's
    /// range, and the minimum body type, and re-rolls all five colors. The sliders and swatches are
    /// set to match before the rebuild.
    /// </summary>
    private void _randomizeMale()
    {
        List<int> maleEyeList = _getMaleEyeIndexList();
        List<int> maleHeadList = _getMaleFaceIndexList();

        EyeIndex = maleEyeList[UnityEngine.Random.Range(0, maleEyeList.Count)];
        HeadIndex = maleHeadList[UnityEngine.Random.Range(0, maleHeadList.Count)];
        // Random.Range with float bounds can return either end, so the result is rounded to an
        // index. The int overload above excludes its upper bound, so every list entry can be
        // picked.
        HairIndex = Mathf.RoundToInt(UnityEngine.Random.Range(HairSlider.minValue, HairSlider.maxValue + 1));
        BeardIndex = Mathf.RoundToInt(UnityEngine.Random.Range(BeardSlider.minValue, BeardSlider.maxValue + 1));
        BodyTypeIndex = Mathf.RoundToInt(BodyTypeSlider.minValue);
        EyeColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        HairColor = _pickReasonableRandomHairColor();
        SkinTone = _pickReasonableRandomSkinTone();
        Color1 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        Color2 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);

        EyeSlider.value = EyeIndex;
        HairSlider.value = HairIndex;
        HeadSlider.value = HeadIndex;
        BeardSlider.value = BeardIndex;
        BodyTypeSlider.value = BodyTypeIndex;

        EyeColorSwatch.color = EyeColor;
        HairColorSwatch.color = HairColor;
        SkinColorSwatch.color = SkinTone;
        CustomColor1Swatch.color = Color1;
        CustomColor2Swatch.color = Color2;

        _updateImage();
    }
    /// <summary>
    /// Same as _randomizeMale but drawing from female or untagged parts, with the beard fixed at
    /// the slider minimum and the body type at the slider maximum.
    /// </summary>
    private void _randomizeFemale()
    {
        List<int> femaleEyeList = _getFemaleEyeIndexList();
        List<int> femaleHeadList = _getFemaleFaceIndexList();

        EyeIndex = femaleEyeList[UnityEngine.Random.Range(0, femaleEyeList.Count)];
        HeadIndex = femaleHeadList[UnityEngine.Random.Range(0, femaleHeadList.Count)];
        HairIndex = Mathf.RoundToInt(UnityEngine.Random.Range(HairSlider.minValue, HairSlider.maxValue + 1));
        BeardIndex = Mathf.RoundToInt(BeardSlider.minValue);
        BodyTypeIndex = Mathf.RoundToInt(BodyTypeSlider.maxValue);
        EyeColor = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        HairColor = _pickReasonableRandomHairColor();
        SkinTone = _pickReasonableRandomSkinTone();
        Color1 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
        Color2 = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);

        EyeSlider.value = EyeIndex;
        HairSlider.value = HairIndex;
        HeadSlider.value = HeadIndex;
        BeardSlider.value = BeardIndex;
        BodyTypeSlider.value = BodyTypeIndex;

        EyeColorSwatch.color = EyeColor;
        HairColorSwatch.color = HairColor;
        SkinColorSwatch.color = SkinTone;
        CustomColor1Swatch.color = Color1;
        CustomColor2Swatch.color = Color2;

        _updateImage();
    }


    /// <summary>
    /// Index lists, in list order, of the parts suitable for each gender, used by the randomizers.
    /// </summary>
    private List<int> _getMaleEyeIndexList()
    {
        return _getGenderedPartList(EyeList, DollPart.Gender.Male);
    }
    private List<int> _getFemaleEyeIndexList()
    {
        return _getGenderedPartList(EyeList, DollPart.Gender.Female);
    }
    private List<int> _getMaleFaceIndexList()
    {
        return _getGenderedPartList(HeadList, DollPart.Gender.Male);
    }
    private List<int> _getFemaleFaceIndexList()
    {
        return _getGenderedPartList(HeadList, DollPart.Gender.Female);
    }

    /// <summary>
    /// Untagged (None) parts suit both genders. An empty result is only logged, and picking
    /// from it would then fail.
    /// </summary>
    private List<int> _getGenderedPartList(List<DollPart> sourceList, DollPart.Gender genderAssignment)
    {
        List<int> partIndexList = new List<int>();

        for (int i = 0; i < sourceList.Count; i++)
        {
            DollPart part = sourceList[i];
            if (part.GenderAssignment == genderAssignment
                || part.GenderAssignment == DollPart.Gender.None)
            {
                partIndexList.Add(i);
            }
        }

        if (partIndexList.Count == 0)
        {
            Debug.LogError("No " + genderAssignment + " parts found.");
        }

        return partIndexList;
    }
    #endregion

    /// <summary>
    /// Maps an equipped item to a sprite index through its DollSprite attribute. An empty slot
    /// gives -1. An empty attribute or an unmatched name logs an error and gives 0, so armor falls
    /// back to the first sprite.
    /// </summary>
    private int _getSpriteIndex(List<Sprite> spriteList, Aspect item)
    {
        if (item == null)
        {
            return -1;
        }

        string attributeString = item.Attributes["DollSprite"].ToString();
        if (attributeString == "")
        {
            Debug.LogError(item.Name + " does not have a DollSprite Attribute");
            return 0;
        }

        for (int i = 0; i < spriteList.Count; i++)
        {
            if (spriteList[i].name == attributeString)
            {
                return i;
            }

        }

        Debug.LogError(item.Name + " valid DollSprite Attribute not found for " + attributeString);
        return 0;
    }

    /// <summary>
    /// DollPart version for items, matched against each part's sprite name rather than its
    /// GameObject name. An empty slot or an unmatched name gives -1, which leaves the item out. An
    /// empty attribute gives 0, which draws the first item.
    /// </summary>
    private int _getSpriteIndex(List<DollPart> spriteList, Aspect item)
    {
        if (item == null)
        {
            return -1;
        }

        string attributeString = item.Attributes["DollSprite"].ToString();
        if (attributeString == "")
        {
            Debug.LogError(item.Name + " does not have a DollSprite Attribute");
            return 0;
        }

        for (int i = 0; i < spriteList.Count; i++)
        {
            if (spriteList[i].SpriteRef.name == attributeString)
            {
                return i;
            }

        }

        Debug.LogError(item.Name + " valid DollSprite Attribute not found for " + attributeString);
        return -1;
    }
}
