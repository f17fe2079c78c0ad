/*
 * Exercises character features through a Game that is driven by key and widget commands: the
 * inventory menu in and out of combat, the stat panel and its popups, the character creator's
 * paper doll and colour picker, and the tip arrows. The later tests check the Aspect, Inventory
 * and AspectFactory rules directly on bare objects. Game-driven tests read the drawn UI back
 * through the private helpers at the bottom, which strip rich-text tags from a named Text and
 * split it into trimmed lines or lettered options. Each test owns its Game through a using
 * declaration, so the Game is disposed when the test returns. The combat tests borrow StartCombat
 * and UntilHeroTurn from CombatTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using uCPf;
using Xunit;

public class CharacterTests
{
    [Fact]
    public void InventoryMenuUnequipsAndEquipsRebuildsTheTokenAndClosingEndsTheTurn()
    {
        using var game = new Game(1);
        GameObject party = game.NewGame();
        // The party object holds its characters as children, and child 0 is the hero whose
        // inventory and token are checked.
        GameObject hero = party.transform.GetChild(0).gameObject;
        // The sprite is kept so the test can show that unequipping builds a new token sprite
        // rather than leaving this instance in place.
        Sprite token = hero.GetComponent<SpriteRenderer>().sprite;
        // This is the turn count before the menu opens, so closing it can be shown to cost exactly
        // one turn.
        int turns = Game.Find<InitiativeTracker>("WorldGrid").TurnsComplete;

        game.Play("I");
        // Equipped items are listed first with their slot label in brackets; pack items follow
        // with their bare names.
        Assert.Equal(new[] { "(Mainhand) Shortsword", "(Offhand) Shield", "(Armor) Leather Armor" }, _options("InventoryMenu"));
        // A picks the first option, so the main-hand Shortsword leaves its slot and moves to the
        // end of the list as a pack item.
        game.Play("A");
        Assert.Equal(new[] { "(Offhand) Shield", "(Armor) Leather Armor", "Shortsword" }, _options("InventoryMenu"));
        Assert.Null(hero.GetComponent<Inventory>().MainHandSlot);
        // With the main hand empty, the doll designer's main item index reads -1.
        Assert.Equal(-1, Game.Find<PaperDollFactory>("DollDesigner").MainItemIndex);
        Assert.NotSame(token, hero.GetComponent<SpriteRenderer>().sprite);
        // The hero gets a new sprite, and the party shows that same sprite instance as its own
        // token.
        Assert.Same(hero.GetComponent<SpriteRenderer>().sprite, party.GetComponent<SpriteRenderer>().sprite);
        // C now picks the third option, the packed Shortsword, which returns to the main hand and
        // restores the first ordering.
        game.Play("C");
        Assert.Equal("Shortsword", hero.GetComponent<Inventory>().MainHandSlot.Name);
        Assert.Equal(new[] { "(Mainhand) Shortsword", "(Offhand) Shield", "(Armor) Leather Armor" }, _options("InventoryMenu"));

        // Several changes made in one visit still cost one turn: the count rises by exactly one
        // when the menu closes.
        game.Play("Escape");
        Assert.False(Game.Find<MenuControl>("InventoryMenu").gameObject.activeSelf);
        Assert.Equal(turns + 1, Game.Find<InitiativeTracker>("WorldGrid").TurnsComplete);
    }

    [Fact]
    public void InCombatTheInventoryMenuUnequipsAndEquipsAndIsRedrawn()
    {
        using var game = new Game(3);
        Inventory gear = CombatTests.StartCombat(game).GetComponent<Inventory>();
        // The test waits for the hero's turn before pressing any menu keys.
        CombatTests.UntilHeroTurn(game);

        // This is the same unequip as outside combat; the option list must also be redrawn while
        // combat runs.
        game.Play("I", "A");
        Assert.Null(gear.MainHandSlot);
        Assert.Equal(new[] { "(Offhand) Shield", "(Armor) Leather Armor", "Shortsword" }, _options("InventoryMenu"));
        game.Play("C");
        Assert.Equal("Shortsword", gear.MainHandSlot.Name);
        Assert.Equal(new[] { "(Mainhand) Shortsword", "(Offhand) Shield", "(Armor) Leather Armor" }, _options("InventoryMenu"));
    }

    [Fact]
    public void ALetterPastADynamicMenusOptionsRunsNothingAndOnlyLogsTheMenusMessage()
    {
        using var game = new Game(1);
        game.NewGame();
        game.Play("I");
        // Console.Error is swapped for a StringWriter to capture the log, and the finally block
        // restores it even if Play throws.
        var log = new StringWriter();
        TextWriter stderr = Console.Error;
        Console.SetError(log);
        // D is the fourth letter, so it maps to index 3, one past the three options shown.
        try { game.Play("D"); } finally { Console.SetError(stderr); }

        Assert.Equal(new[] { "(Mainhand) Shortsword", "(Offhand) Shield", "(Armor) Leather Armor" }, _options("InventoryMenu"));
        // Only the text before " Attempting" is compared, so the rest of the logged message does
        // not affect the result.
        Assert.Equal("Error: Index 3 is out of range.", log.ToString().Split(" Attempting")[0]);
    }

    [Fact]
    public void StatsShowTheStatBlockThenAttributesAndConditionsAndEscapeGoesBackWithoutATurn()
    {
        using var game = new Game(3);
        game.NewGame();
        // The turn count is recorded so the test can show that browsing stats and leaving with
        // Escape costs no turn.
        int turns = Game.Find<InitiativeTracker>("WorldGrid").TurnsComplete;

        game.Play("S");
        // The Hit Die +2 and Melee Modifier -1 in this block match the Hearty +2 and Pacifist -1
        // lines of the attribute popup checked next.
        Assert.Equal("Hero\nLevel: 1\nHP: 10/10\nHit Die: D8+2\nAC: 15\nInitiative Modifier: 0\nMelee Modifier: -1\nDamage: 1d6\n", _plain("StatBlock"));
        game.Play("A");
        // Lines are trimmed, and the final newline of the popup text yields the last empty
        // element.
        Assert.Equal(new[] { "Attributes", "", "Punch Damage: 1d1", "Hearty Hit Point Mod: +2", "Light Sleeper Wake Chance: +1", "Pacifist Melee: -1", "" }, _lines("StatusPopupText"));
        // Escape closes the popup and returns to the panel, and B then opens the conditions popup.
        game.Play("Escape", "B");
        Assert.Equal("Conditions\n\nNone", _plain("StatusPopupText"));
        game.Play("Escape");
        Assert.False(Game.Find<MessageDisplayControl>("StatusPopup").gameObject.activeSelf);
        // Closing the popup hands input back to the stat panel, which stays open and enabled.
        Assert.True(Game.Find<MenuControl>("StatPanel").enabled);

        // A second Escape closes the panel and gives control back to the world grid.
        game.Play("Escape");
        Assert.False(Game.Find<MenuControl>("StatPanel").gameObject.activeSelf);
        Assert.True(Game.Find<WorldInputControl>("WorldGrid").enabled);
        Assert.Equal(turns, Game.Find<InitiativeTracker>("WorldGrid").TurnsComplete);
    }

    /// <summary>
    /// The hero for each seed holds a melee damage aspect, and the damage line appends its signed
    /// value to the weapon's 1d6, for example 1d6 and -1 gives 1d6-1.
    /// </summary>
    [Theory]
    [InlineData(6, "Limp Wrist", "Damage: 1d6-1")]
    [InlineData(8, "Heavy Handed", "Damage: 1d6+1")]
    public void TheDamageLineAddsTheSignedMeleeDamageOfTheAspects(int seed, string aspect, string damage)
    {
        using var game = new Game(seed);
        CombatStats hero = game.NewGame().transform.GetChild(0).GetComponent<CombatStats>();
        // This checks the premise first, so a seed that stops producing the aspect fails here
        // rather than on the damage line.
        Assert.Contains(hero.AspectList, a => a.Name == aspect);

        game.Play("S");
        Assert.Contains(damage, _lines("StatBlock"));
    }

    [Fact]
    public void WithTheMainHandEmptiedTheStatsShowTheBestDamageAspect()
    {
        using var game = new Game(3);
        game.NewGame();
        game.Play("I", "A", "Escape", "S");

        // With no weapon, the damage line falls back to the best damage aspect, here the 1d1 Punch
        // listed among this hero's attributes.
        Assert.Contains("Damage: 1d1", _lines("StatBlock"));
    }

    [Fact]
    public void AHeldConditionShowsInTheStatBlockAndTheConditionsPopup()
    {
        using var game = new Game(1);
        // The condition is added straight onto CombatStats, so only its display is under test.
        game.NewGame().transform.GetChild(0).GetComponent<CombatStats>().AddCondition(AspectFactory.CreateAsleepCondition());

        game.Play("S");
        // A held condition is printed as the last line of the stat block.
        Assert.Equal("Asleep", _lines("StatBlock").Last());
        // AC 10 reflects the Asleep armor penalty.
        Assert.Contains("AC: 10", _lines("StatBlock"));
        game.Play("B");
        Assert.StartsWith("Conditions\n\nAsleep Effect: ", _plain("StatusPopupText"));
    }

    [Fact]
    public void TheCreatorShapesTheDollAndTheChosenAttributeBecomesAnAspectOfTheNamedCharacter()
    {
        using var game = new Game(1);
        // A on the opening screen starts character creation with the doll designer.
        game.Play("A");
        PaperDollFactory doll = Game.Find<PaperDollFactory>("DollDesigner");
        Sprite shown = doll.Preview.sprite;
        // The slide command sets the named slider; the hair index follows it, and the preview
        // sprite is rebuilt.
        game.Play("slide HairSlider 1");
        Assert.Equal(1, doll.HairIndex);
        Assert.NotSame(shown, doll.Preview.sprite);
        // The replaced build is released with its texture.
        Assert.True(shown == null && shown.texture == null);
        shown = doll.Preview.sprite;
        // Randomize also replaces the preview sprite.
        game.Play("click Randomize");
        Assert.NotSame(shown, doll.Preview.sprite);

        // The expected colour is the current hair colour with only the hue moved to 0.5, because
        // the picker opens on the swatch's own colour.
        HSV picked = HSV.FromColor(doll.HairColorSwatch.color);
        picked.h = 0.5f;
        // The hue slider updates both the swatch and the doll's stored hair colour at once, before
        // Done is clicked.
        game.Play("click HairColor", "slide Hue 0.5");
        Assert.True(doll.HairColorSwatch.color == picked);
        Assert.True(doll.HairColor == picked);
        game.Play("slide Saturation 1", "slide Brightness 1", "click Done");
        Assert.False(Game.Find<ColorPicker>("ColorPicker").gameObject.activeSelf);
        // Color2 is given the same hue, saturation and brightness as the hair, so the two colours
        // must end up equal.
        game.Play("click Color2", "slide Hue 0.5", "slide Saturation 1", "slide Brightness 1", "click Done");
        Assert.True(doll.Color2 == doll.HairColor);

        // Return with no name entered opens BadNameBox; a second Return dismisses it and puts
        // focus back in the name field.
        game.Play("Return");
        Assert.True(Game.Find<MessageDisplayControl>("BadNameBox").gameObject.activeSelf);
        game.Play("Return");
        Assert.False(Game.Find<MessageDisplayControl>("BadNameBox").gameObject.activeSelf);
        Assert.True(Game.Find<InputField>("NameField").isFocused);
        // The quoted text is typed into the field, and Return submits it and moves on to the
        // attribute menu.
        game.Play("\"Hero\" Return");
        Assert.Equal("Choose an attribute", _plain("AttributeMenuTitle"));
        game.Play("C");
        GameObject hero = game.Party.transform.GetChild(0).gameObject;
        Assert.Equal("Hero", hero.name);
        // Single requires exactly one Brawler aspect on the new character, and its Melee value
        // must be 2.
        Assert.Equal(2, hero.GetComponent<CombatStats>().AspectList.Single(a => a.Name == "Brawler").GetIntValue("Melee"));
    }

    [Fact]
    public void AFaceIsRecolouredAsTheBareHeadUnderItIs()
    {
        using var game = new Game(1);
        game.Play("A");
        PaperDollFactory doll = Game.Find<PaperDollFactory>("DollDesigner");
        // Each part keeps its key colours in row 17: paint the skin key on the bare head and on face 1.
        Color key = new Color(1, 0, 1);
        // The bare head is HeadList[0] with its marked pixel at y 12; face 1 is HeadList[1] at y
        // 10. Both get the key colour at x 10.
        foreach ((Texture2D art, int y) in new[] { (doll.HeadList[0].SpriteRef.texture, 12), (doll.HeadList[1].SpriteRef.texture, 10) })
        {
            art.SetPixel(0, 17, key);
            art.SetPixel(10, y, key);
        }

        // Sliding to 0 first makes the move to 1 a change that rebuilds the preview.
        game.Play("slide HeadSlider 0", "slide HeadSlider 1");

        // The preview is four times the size, so (10, 10) and (10, 12) show at (41, 41) and (41, 49).
        Texture2D shown = doll.Preview.sprite.texture;
        // Equal pixels mean the face's key-coloured pixel was painted with the same colour as the
        // head's skin pixel.
        Assert.True(shown.GetPixel(41, 41) == shown.GetPixel(41, 49));
    }

    [Fact]
    public void EachSwatchOpensThePickerOnItsOwnColourAndOnlyThatSwatchIsRecoloured()
    {
        using var game = new Game(1);
        game.Play("A");
        PaperDollFactory doll = Game.Find<PaperDollFactory>("DollDesigner");
        // The hair colour is kept to show that recolouring Color2 leaves it untouched.
        Color hair = doll.HairColor;
        // The expected Color2 is its own colour with only the brightness set to 0.5.
        HSV picked = HSV.FromColor(doll.Color2);
        picked.v = 0.5f;

        // The hair picker is opened and closed first, so the check that follows shows the picker
        // reloading Color2's own colour.
        game.Play("click HairColor", "click Done", "click Color2");
        Assert.True(Game.Find<ColorPicker>("ColorPicker").color == doll.Color2);
        game.Play("slide Brightness 0.5");
        Assert.True(doll.Color2 == picked);
        // The stored colour and the swatch image both change, while the hair colour stays as it
        // was.
        Assert.True(doll.CustomColor2Swatch.color == picked);
        Assert.True(doll.HairColor == hair);
    }

    [Fact]
    public void MergeAddsTheNumbersOfAnAspectOfTheSameNameOnly()
    {
        Aspect hearty = AspectFactory.Hearty();
        // Two Hearty aspects merge their hit point mods, 1 + 1 = 2. Sickly has a different name,
        // so merging it changes nothing.
        hearty.Merge(AspectFactory.Hearty());
        hearty.Merge(AspectFactory.Sickly());
        Aspect haste = new Aspect("Haste", AspectType.Condition);
        haste.Data["Speed"] = 0.5f;
        // Float values add as well: merging a copy of itself gives 0.5 + 0.5 = 1.
        haste.Merge(haste.Copy());

        Assert.Equal(2, hearty.GetIntValue("Hit Point Mod"));
        Assert.Equal(1f, (float)haste.Data["Speed"]);
    }

    [Fact]
    public void StackablesAddedToThePackStackOnTheFirstOfTheirNameAndOnlyStackablesStack()
    {
        Inventory inventory = _inventory();
        inventory.AddToInventory(_arrows(3));
        inventory.AddToInventory(AspectFactory.CreateShield());
        // The second Arrows joins the first entry of that name, 3 + 2 = 5. Shields carry no stack
        // count and stay as separate entries.
        inventory.AddToInventory(_arrows(2));
        inventory.AddToInventory(AspectFactory.CreateShield());
        Aspect hearty = AspectFactory.Hearty();
        // Stack on an aspect without a stack count does not make it a stack.
        hearty.Stack(2);

        Assert.Equal(new[] { "Arrows", "Shield", "Shield" }, inventory.PackList.Select(a => a.Name));
        Assert.Equal(5, inventory.PackList[0].GetIntValue("stack"));
        Assert.False(hearty.IsStack());
    }

    [Fact]
    public void EquipItemFillsTheItemsOwnSlotReplacingItAndRefusesAPackOnlyItem()
    {
        Inventory inventory = _inventory();
        // The instance is kept so the test can check that the slot holds this exact object.
        Aspect longsword = AspectFactory.CreateLongSword();

        Assert.True(inventory.EquipItem(AspectFactory.CreateShortsword()));
        Assert.True(inventory.EquipItem(AspectFactory.CreateShield()));
        Assert.True(inventory.EquipItem(AspectFactory.CreateChainMail()));
        // Equipping into an occupied slot still returns true, and the Longsword replaces the
        // Shortsword.
        Assert.True(inventory.EquipItem(longsword));
        // Hearty has no equipment slot, so EquipItem refuses it.
        Assert.False(inventory.EquipItem(AspectFactory.Hearty()));
        Assert.Same(longsword, inventory.MainHandSlot);
        Assert.Equal("Shield", inventory.OffHandSlot.Name);
        Assert.Equal("Chain Mail", inventory.ArmorSlot.Name);
    }

    [Fact]
    public void UnequipItemMovesTheItemToThePackAndAnEmptySlotAddsNothing()
    {
        Inventory inventory = _inventory();
        inventory.EquipItem(AspectFactory.CreateLeatherArmor());

        Assert.True(inventory.UnequipItem(InventorySlot.Armor));
        // A second unequip of the same slot finds it empty and returns false, as do the
        // never-filled Offhand and PackOnly.
        Assert.False(inventory.UnequipItem(InventorySlot.Armor));
        Assert.False(inventory.UnequipItem(InventorySlot.Offhand));
        Assert.False(inventory.UnequipItem(InventorySlot.PackOnly));
        Assert.Null(inventory.ArmorSlot);
        Assert.Equal(new[] { "Leather Armor" }, inventory.PackList.Select(a => a.Name));
    }

    [Fact]
    public void EquipItemFromPackEquipsOnlyAnEquippableItemOfThatNameAndPacksTheOneItReplaces()
    {
        Inventory inventory = _inventory();
        inventory.EquipItem(AspectFactory.CreateLeatherArmor());
        inventory.AddToInventory(AspectFactory.Hearty());
        inventory.AddToInventory(AspectFactory.CreateShield());
        inventory.AddToInventory(AspectFactory.CreateChainMail());

        // No Longsword is in the pack, so this call does nothing, and Hearty stays packed because
        // it cannot be equipped.
        inventory.EquipItemFromPack("Longsword");
        inventory.EquipItemFromPack("Hearty");
        inventory.EquipItemFromPack("Shield");
        // The Chain Mail displaces the Leather Armor, which is appended to the pack after Hearty.
        inventory.EquipItemFromPack("Chain Mail");

        Assert.Equal("Shield", inventory.OffHandSlot.Name);
        Assert.Equal("Chain Mail", inventory.ArmorSlot.Name);
        Assert.Null(inventory.MainHandSlot);
        Assert.Equal(new[] { "Hearty", "Leather Armor" }, inventory.PackList.Select(a => a.Name));
    }

    [Fact]
    public void TheNegativeStartingAspectIsNeverTheOppositeOfAHeldAspect()
    {
        // InitState seeds Unity's random generator so the 30 draws are repeatable.
        UnityEngine.Random.InitState(3);
        var held = new List<Aspect> { AspectFactory.CreatePunch(), AspectFactory.Hearty(), AspectFactory.Forehanded(), AspectFactory.Brawler(), AspectFactory.HeavyHanded(), AspectFactory.Evasive() };

        IEnumerable<string> drawn = Enumerable.Range(0, 30).Select(_ => AspectFactory.ChooseNegativeStartingAspect(held).Name).ToList();

        // With all six of these held, every draw is expected to be Heavy Sleeper.
        Assert.All(drawn, name => Assert.Equal("Heavy Sleeper", name));
    }

    [Fact]
    public void ThePositiveStartingAspectIsNeverTheOneAlreadyChosen()
    {
        UnityEngine.Random.InitState(3);

        IEnumerable<string> drawn = Enumerable.Range(0, 30).Select(_ => AspectFactory.ChoosePositiveStartingAspect(AspectFactory.Evasive()).Name).ToList();

        Assert.DoesNotContain("Evasive", drawn);
        // Across 30 draws the test expects five different names, none of them Evasive.
        Assert.Equal(5, drawn.Distinct().Count());
    }

    [Fact]
    public void ABalancedStartingListHoldsTwoDifferentPositivesAndANegative()
    {
        UnityEngine.Random.InitState(3);
        for (int i = 0; i < 30; i++)
        {
            List<Aspect> drawn = AspectFactory.ChooseBalancedStartingAspectList();
            // The sign of each aspect's first data value marks it positive or negative, in the
            // order two positives then one negative.
            Assert.Equal(new[] { 1, 1, -1 }, drawn.Select(a => Math.Sign((int)a.Data.Properties().First().Value)));
            Assert.NotEqual(drawn[0].Name, drawn[1].Name);
        }
    }

    [Fact]
    public void TheArrowKeysStepThroughTheTipsAndWrapAtBothEnds()
    {
        const string first = "If combat gets too tough, you can run away by walking off the edge of the combat map.";
        using var game = new Game(4);
        Text tip = Game.Find<Text>("Tip");
        Assert.Equal(first, tip.text);

        // LeftArrow from the first tip wraps to the last one.
        game.Play("LeftArrow");
        Assert.Equal("To attack an enemy, just bump into them.", tip.text);
        game.Play("RightArrow");
        Assert.Equal(first, tip.text);
        // RightArrow steps forward to the next tip, and LeftArrow then returns to the first.
        game.Play("RightArrow");
        Assert.Equal("Rest when you're wounded by pressing the R key.", tip.text);
        game.Play("LeftArrow");
        Assert.Equal(first, tip.text);
    }

    /// <summary>
    /// The regex removes every angle-bracket tag, such as colour markup, so assertions compare only
    /// the visible text.
    /// </summary>
    private static string _plain(string textName) => Regex.Replace(Game.Find<Text>(textName).text, "<[^>]*>", "");

    /// <summary>
    /// Each line is trimmed at its end, and a trailing newline leaves an empty last element.
    /// </summary>
    private static string[] _lines(string textName) => _plain(textName).Split('\n').Select(line => line.TrimEnd()).ToArray();

    /// <summary>The option texts of a menu as drawn, without their letters.</summary>
    private static string[] _options(string menuName) =>
        _lines(menuName + "Options").Where(line => Regex.IsMatch(line, "^[a-j]\\. ")).Select(line => line.Substring(3)).ToArray();

    /// <summary>
    /// A bare GameObject carrying only an Inventory lets the inventory rules be tested without
    /// starting a game.
    /// </summary>
    private static Inventory _inventory() => new GameObject("Hero", typeof(Inventory)).GetComponent<Inventory>();

    private static Aspect _arrows(int count)
    {
        Aspect arrows = new Aspect("Arrows", AspectType.Item);
        // The count is stored under the stack key, the value that stacking adds up.
        arrows.Data["stack"] = count;
        return arrows;
    }
}
