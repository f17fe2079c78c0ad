/*
 * Builds the whole scene in code: camera, managers, sounds, the hex world and combat grids, the UI
 * canvas with its menus and dialogs, and the player and monster blueprints. Build first creates
 * every object and hides the ones shown only later. It then sets the cross references between
 * components in one wiring pass at the end, because many fields point at objects made further
 * down. Every helper makes its object through _make, so components are added in the order they are
 * listed. Menus pair their option texts with UnityEvents added by _action in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using uCPf;

/// <summary>
/// Builds the game's one scene in code, in place of the scene file: every object, its components
/// and the fields the scene sets on them. Menu actions are the calls the scene wires in its
/// inspector. Art and sounds are blank placeholders.
/// </summary>
public static partial class GameScene
{
    /// <summary>
    /// Build never reads this name.
    /// </summary>
    public const string Name = "Main";

    /// <summary>The hex cell of the grids: pointy-top, turned so that a cell's x runs north.</summary>
    private static readonly Vector3 CellSize = new Vector3(1f, 1.1547f, 0f);

    /// <summary>
    /// Works only through side effects, since every object is created new at the scene root or
    /// under another new object; a second call builds a second full copy.
    /// </summary>
    public static void Build()
    {
        // Camera and event system
        GameObject cameraObj = _make("Main Camera", null, typeof(Camera), typeof(CameraCenter), typeof(CameraShake));
        // A z of -10 keeps the camera back from the z 0 plane. A Unity camera looks along +z, so
        // the sprites and tilemaps at z 0 lie in front of it.
        cameraObj.transform.position = new Vector3(0, 0, -10);
        EventSystem eventSystem = _add<EventSystem>("EventSystem", null);
        // This one mixer is shared by the three volume sliders and by _buildMusic.
        AudioMixer mixer = new AudioMixer { name = "CentralMixer" };

        // Managers
        GameObject manager = _make("GameManager", null, typeof(ModeSwitcher), typeof(GameSave), typeof(PlayerCharacterFactory));
        // All three managers sit on one object, so they are fetched with GetComponent rather than
        // made separately.
        ModeSwitcher mode = manager.GetComponent<ModeSwitcher>();
        GameSave save = manager.GetComponent<GameSave>();
        PlayerCharacterFactory characterFactory = manager.GetComponent<PlayerCharacterFactory>();

        // Sounds
        Transform sounds = _make("Sounds", null).transform;
        AudioSource menuSelect = _sound("MenuSelect", sounds);
        AudioSource moveSound = _sound("MoveSound", sounds);
        AudioSource roughSound = _sound("RoughSound", sounds);
        AudioSource blockedSound = _sound("BlockedSound", sounds);
        AudioSource swingSound = _sound("AttackSwingSound", sounds);
        AudioSource hitSound = _sound("AttackHitSound", sounds);
        // The kill sound gets a 0.5 s clip, while the others take the 0.2 s default.
        AudioSource killSound = _sound("KillSound", sounds, 0.5f);

        // World
        GameObject world = _make("World", null);
        GameObject worldGridObj = _make("WorldGrid", world.transform, typeof(Grid), typeof(WorldFactory), typeof(InitiativeTracker), typeof(WorldInputControl));
        // _hexGrid configures the Grid that _make already added to this object.
        Grid worldGrid = _hexGrid(worldGridObj);
        WorldFactory worldFactory = worldGridObj.GetComponent<WorldFactory>();
        InitiativeTracker worldInitiative = worldGridObj.GetComponent<InitiativeTracker>();
        WorldInputControl worldInput = worldGridObj.GetComponent<WorldInputControl>();
        // Input starts off: the main menu hands control to it when a game begins.
        worldInput.enabled = false;
        Tilemap worldTilemap = _add<Tilemap>("WorldTilemap", worldGridObj.transform);
        Tilemap debugTilemap = _add<Tilemap>("DebugTilemap", worldGridObj.transform);
        // Fov shares its object with the Tilemap it is given below, so the FOV overlay is drawn on
        // the world grid.
        GameObject fovObj = _make("FovTilemap", worldGridObj.transform, typeof(Tilemap), typeof(Fov));
        Fov fov = fovObj.GetComponent<Fov>();
        Transform worldMobs = _make("WorldMobs", world.transform, typeof(MobListControl)).transform;
        WorldEncounterSpawner spawner = _add<WorldEncounterSpawner>("EncounterSpawner", world.transform);

        worldFactory.WorldTileMap = worldTilemap;
        worldFactory.WorldGrid = worldGrid;
        worldFactory.SeaTileBp = _tile("Sea");
        worldFactory.PlainsTileBp = _tile("Plains");
        worldFactory.MountainTileBp = _tile("Mountain");
        worldFactory.PeakTileBp = _tile("Peak");
        worldFactory.ForestTileBp = _tile("Forest");
        worldFactory.SwampTileBp = _tile("Swamp");
        worldFactory.DesertTileBp = _tile("Desert");
        worldFactory.TundraTileBp = _tile("Tundra");
        fov.WorldData = worldFactory;
        fov.FovTilemap = fovObj.GetComponent<Tilemap>();
        fov.WorldGrid = worldGrid;
        fov.ViewDistance = 6;
        fov.HexBp = _tile("Hex");
        worldInitiative.RandomEncoutners = spawner;

        // Combat arena, shown only during combat and rest
        GameObject combatGridObj = _make("CombatGrid", null, typeof(Grid), typeof(CombatHexGridFactory), typeof(InitiativeTracker), typeof(CombatInputControl));
        // Deactivated straight away. Its components still take all their fields below, because
        // writing fields on an inactive object works as usual.
        combatGridObj.SetActive(false);
        CombatHexGridFactory battlefield = combatGridObj.GetComponent<CombatHexGridFactory>();
        InitiativeTracker combatInitiative = combatGridObj.GetComponent<InitiativeTracker>();
        CombatInputControl combatInput = combatGridObj.GetComponent<CombatInputControl>();
        battlefield.CombatGrid = _hexGrid(combatGridObj);
        battlefield.BattlefieldTileMap = _add<Tilemap>("CombatTilemap", combatGridObj.transform);
        // The combat map reuses the world's tile instances, so each biome has one Tile for both
        // grids.
        battlefield.SeaTileBp = worldFactory.SeaTileBp;
        battlefield.PlainsTileBp = worldFactory.PlainsTileBp;
        battlefield.MountainTileBp = worldFactory.MountainTileBp;
        battlefield.PeakTileBp = worldFactory.PeakTileBp;
        battlefield.ForestTileBp = worldFactory.ForestTileBp;
        battlefield.SwampTileBp = worldFactory.SwampTileBp;
        battlefield.DesertTileBp = worldFactory.DesertTileBp;
        battlefield.TundraTileBp = worldFactory.TundraTileBp;
        combatInitiative.CombatInput = combatInput;
        Transform combatMobs = _make("CombatMobs", null).transform;
        Transform obstacles = _make("CombatObstacles", null).transform;
        // Sixteen plain obstacles form a pool under CombatObstacles, each one hidden by _obstacle.
        // The campfire made next becomes a seventeenth member of the same pool.
        for (int i = 0; i < 16; i++)
        {
            _obstacle("Obstacle" + i, obstacles, combatMobs, battlefield);
        }
        ObstacleProperties campfire = _obstacle("Campfire", obstacles, combatMobs, battlefield);
        campfire.IsCampfire = true;
        campfire.BlocksMovement = true;
        campfire.Renderer.sprite = _sprite("campfire");
        // The Light has to be added before CampfireLight, so that GetComponent on the next line
        // finds it.
        campfire.gameObject.AddComponent<Light>();
        campfire.gameObject.AddComponent<CampfireLight>().lightComp = campfire.GetComponent<Light>();

        // Interface
        Transform canvas = _make("Canvas", null, typeof(RectTransform)).transform;
        GameObject interfaces = _make("Interfaces", canvas, typeof(RectTransform));
        Transform ui = interfaces.transform;
        _make("Background", ui, typeof(RectTransform), typeof(GradationUI), typeof(BackGroundEffect));
        GameObject title = _text("Title", ui).gameObject;
        GameTips tips = _add<GameTips>("TipsContainer", ui);
        tips.TipText = _text("Tip", tips.transform);

        Transform messageLog = _make("MessageLog", ui, typeof(RectTransform), typeof(MessageHistoryDisplay)).transform;
        MessageHistoryDisplay history = messageLog.GetComponent<MessageHistoryDisplay>();
        history.Fader = _add<TextFade>("MessageLines", messageLog);
        // Three child lines, Message0 to Message2, are the only entries added to OutputLineList
        // here.
        for (int i = 0; i < 3; i++)
        {
            history.OutputLineList.Add(_text("Message" + i, history.Fader.transform));
        }

        Text playerPanel = _text("PlayerCombatPanel", _make("PlayerCombatBox", ui, typeof(RectTransform)).transform);
        Text mobPanel = _text("MobCombatPanel", _make("MobCombatBox", ui, typeof(RectTransform)).transform);
        // The parent boxes are hidden rather than the texts; deactivating a parent hides the Text
        // under it too.
        playerPanel.transform.parent.gameObject.SetActive(false);
        mobPanel.transform.parent.gameObject.SetActive(false);

        // MainMenuControl comes first on its object, so that it sees Escape, and saves the
        // configuration, before the menu closes.
        GameObject mainMenuObj = _make("MainMenu", ui, typeof(RectTransform), typeof(MainMenuControl));
        // The options map in order onto the _action calls below: New Game to the creator lambda,
        // Controls to ConfigureInput, Sound to ConfigureSound, Save Game to SaveGameOption, Load
        // Game to LoadGameOption, and Quit to ExitGame.
        MenuControl mainMenu = _menu(mainMenuObj, menuSelect, "Main Menu", "New Game", "Controls", "Sound", "Save Game", "Load Game", "Quit");
        MainMenuControl mainMenuControl = mainMenuObj.GetComponent<MainMenuControl>();
        // Escape does not close the menu until a game is running.
        mainMenu.DeactivateEscape = true;

        // This text only lists keys; nothing here binds them.
        MessageDisplayControl inputConfig = _dialog("InputConfigMenu", ui,
            "Controls\nMove: keypad 1-9, wait: keypad 5\nRest: R, stats: S, inventory: I\nQuick save: F5, quick load: F9\nPan: arrow keys, zoom: PageUp/PageDown\nMenus: letter keys, Esc: back");
        MessageDisplayControl soundConfig = _dialog("SoundConfigMenu", ui, "Sound");
        // Master, Music and Effects sit at indices 0, 1 and 2, the same order used when
        // MainMenuControl is wired at the end.
        VolumeSliderControl[] volumes = new VolumeSliderControl[3];
        string[] volumeNames = { "MasterVolume", "MusicVolume", "EffectsVolume" };
        for (int i = 0; i < 3; i++)
        {
            // The lambda reads volume only when the slider fires, and by then volume has been
            // assigned on the line that follows. Because it is declared inside the loop, each
            // slider captures its own control.
            VolumeSliderControl volume = null;
            Slider slider = _slider(volumeNames[i], soundConfig.transform, -80, 0, _ => volume.AdjustVolume());
            volume = slider.gameObject.AddComponent<VolumeSliderControl>();
            volume.ExposedParameterName = volumeNames[i];
            volume.SliderObject = slider;
            volume.CentralMixer = mixer;
            volume.MenuSelectSound = menuSelect;
            volumes[i] = volume;
        }

        // Shared by the save and load controllers and hidden until they show it.
        GameObject pleaseWait = _text("PleaseWait", ui).gameObject;
        pleaseWait.GetComponent<Text>().text = "Please wait...";
        pleaseWait.AddComponent<IconRotater>();
        pleaseWait.SetActive(false);

        MessageDisplayControl saveDialog = _dialog("SaveGameDialog", ui, "Save Game: a-j saves to a slot; click a slot to name it");
        SaveMenuController saveMenu = saveDialog.gameObject.AddComponent<SaveMenuController>();
        saveMenu.PleaseWaitBox = pleaseWait;
        saveMenu.SaveManager = save;
        saveMenu.MenuBeep = menuSelect;
        // The save slots get the save controller and no load controller; the load dialog below
        // gets the opposite pair.
        saveMenu.FileFieldList = _fileFields("SaveSlot", saveDialog, saveMenu, null);

        MenuControl loadConfirm = _menu(_make("LoadConfirmDialog", ui, typeof(RectTransform)), menuSelect, "Load a game? Unsaved progress is lost.", "Yes", "No");
        loadConfirm.IsConfirmation = true;
        SaveMenuConfirmation confirmation = loadConfirm.gameObject.AddComponent<SaveMenuConfirmation>();
        confirmation.ThisMenu = loadConfirm;
        // ThisMenu and LoadConfirmationBox both refer to the same menu.
        confirmation.LoadConfirmationBox = loadConfirm;
        confirmation.GameSaveMenu = saveDialog;
        // Yes runs OnLoadConfirm and No runs CloseMenu, matching the option order.
        _action(loadConfirm, confirmation.OnLoadConfirm);
        _action(loadConfirm, loadConfirm.CloseMenu);

        MessageDisplayControl loadDialog = _dialog("LoadGameDialog", ui, "Load Game: a-j loads a slot");
        LoadMenuController loadMenu = loadDialog.gameObject.AddComponent<LoadMenuController>();
        loadMenu.PleaseWaitBox = pleaseWait;
        loadMenu.SaveManager = save;
        loadMenu.MenuBeep = menuSelect;
        loadMenu.FileFieldList = _fileFields("LoadSlot", loadDialog, null, loadMenu);
        // Set here rather than with the other fields, because the confirmation is built before the
        // load dialog exists.
        confirmation.GameLoadMenu = loadDialog;

        MenuControl inventoryMenu = _menu(_make("InventoryMenu", ui, typeof(RectTransform)), menuSelect, "Inventory");
        // Made with no option texts and marked dynamic, and it gets no static actions.
        inventoryMenu.IsDynamicMenu = true;
        InventoryAction inventoryAction = inventoryMenu.gameObject.AddComponent<InventoryAction>();

        MenuControl statMenu = _menu(_make("StatPanel", ui, typeof(RectTransform)), menuSelect, "Stats", "Attributes", "Conditions");
        // Starts with an empty body and is handed to StatusPanelActions as its Display.
        MessageDisplayControl statusPopup = _dialog("StatusPopup", ui, "");
        StatDisplay statPanel = statMenu.gameObject.AddComponent<StatDisplay>();
        StatusPanelActions statActions = statMenu.gameObject.AddComponent<StatusPanelActions>();
        statPanel.DisplayArea = _text("StatBlock", statMenu.transform);
        statPanel.Actions = statActions;
        statActions.Display = statusPopup;
        // Attributes opens the attribute view and Conditions opens the condition view, in option
        // order.
        _action(statMenu, statActions.OpenAttributeView);
        _action(statMenu, statActions.OpenConditionView);

        // Character creator: the doll designer with the name field, then the attribute menu
        MessageDisplayControl creator = _dialog("CharacterCreator", ui, "Create your character: type a name, Return to accept");
        // The designer is a child of the creator dialog, so hiding the creator hides the designer
        // too.
        PaperDollFactory doll = _buildPaperDoll(creator.transform, eventSystem);
        MessageDisplayControl badName = _dialog("BadNameBox", ui, "Your character needs a name.");
        MenuControl attributeMenu = _menu(_make("AttributeMenu", ui, typeof(RectTransform)), menuSelect, "Choose an attribute");
        attributeMenu.IsDynamicMenu = true;
        attributeMenu.DeactivateEscape = true;
        AttributeSelectMenuControl attributeSelect = attributeMenu.gameObject.AddComponent<AttributeSelectMenuControl>();
        attributeSelect.AspectPanelMenu = attributeMenu;
        attributeSelect.MainMenu = mainMenuControl;
        CharacterNamer namer = _make("NamePanel", creator.transform, typeof(RectTransform), typeof(CharacterNamer)).GetComponent<CharacterNamer>();
        namer.CharacterFactory = characterFactory;
        namer.NameTextField = _inputField("NameField", namer.transform);
        namer.BadNameBox = badName;
        namer.CharacterCreator = creator;
        namer.MainMenu = mainMenuControl;
        namer.AttributeMenu = attributeMenu;
        // The creator is the only dialog given an accept event, which makes it the exception to
        // the _dialog rule about Return; the event calls SetPartyLeaderName.
        creator.OnAcceptPressed = new UnityEvent();
        creator.OnAcceptPressed.AddListener(namer.SetPartyLeaderName);
        // The inventory and the character factory share this one doll as their TokenFactory.
        inventoryAction.TokenFactory = doll;

        // New Game: the creator is activated before Setup receives the main menu object, and the
        // main menu is hidden last.
        _action(mainMenu, () =>
        {
            creator.gameObject.SetActive(true);
            creator.Setup(mainMenu.gameObject);
            mainMenu.gameObject.SetActive(false);
        });
        _action(mainMenu, mainMenuControl.ConfigureInput);
        _action(mainMenu, mainMenuControl.ConfigureSound);
        _action(mainMenu, mainMenuControl.SaveGameOption);
        _action(mainMenu, mainMenuControl.LoadGameOption);
        _action(mainMenu, mainMenuControl.ExitGame);

        // Each panel is hidden only after it is fully built. The main menu is not in this list, so
        // it stays visible.
        foreach (Component dialog in new Component[] { inputConfig, soundConfig, saveDialog, loadDialog, loadConfirm, inventoryMenu, statusPopup, statMenu, creator, badName, attributeMenu })
        {
            dialog.gameObject.SetActive(false);
        }

        // Game over
        GameObject gameOverHolder = _make("GameOverHolder", canvas, typeof(RectTransform));
        GameOverControl gameOver = _make("GameOverScreen", gameOverHolder.transform, typeof(RectTransform), typeof(GameOverControl)).GetComponent<GameOverControl>();
        gameOver.GameOverText = _text("GameOverText", gameOver.transform);
        gameOver.WorldGrid = worldGridObj;
        gameOver.CombatGrid = combatGridObj;
        gameOver.GameInterfaces = interfaces;
        gameOver.gameObject.SetActive(false);

        // Music
        MusicController music = _buildMusic(null, mixer);

        // Blueprints
        GameObject partyBp = EngineLoop.MakeAsset(_make("PlayerParty", null, typeof(SpriteRenderer), typeof(WorldPlayerMover), typeof(PlayerPartyControl), typeof(Squish)));
        // The player character is a combatant with CombatPlayerMover and TokenDataHolder, while
        // mobs get the mob mover and AI instead.
        GameObject characterBp = EngineLoop.MakeAsset(_combatant("PlayerCharacter", typeof(CombatPlayerMover), typeof(TokenDataHolder)));
        GameObject skeleton = _mobBp("Skeleton");
        GameObject goblin = _mobBp("Goblin");
        GameObject hobgoblin = _mobBp("Hobgoblin");
        GameObject claw = _mobBp("CrawlingClaw");
        // Three encounters, each spawning a boss and a list of mooks; the Goblins encounter pairs
        // a Hobgoblin boss with Goblin mooks, and one blueprint may fill both roles.
        spawner.EncounterTable = new List<GameObject>
        {
            _encounterBp("Skeletons", skeleton, skeleton),
            _encounterBp("Goblins", hobgoblin, goblin),
            _encounterBp("Claws", claw, claw)
        };

        // Wiring
        worldInput.WorldGrid = worldGrid;
        worldInput.WorldData = worldFactory;
        worldInput.BiomeTilemap = worldTilemap;
        worldInput.DebugTilemap = debugTilemap;
        worldInput.MobList = worldMobs;
        worldInput.InitiativeOrder = worldInitiative;
        worldInput.Mode = mode;
        worldInput.InventoryMenu = inventoryMenu;
        worldInput.StatPanel = statPanel;
        worldInput.MainMenu = mainMenu;
        worldInput.SaveControl = save;

        combatInput.CombatInitiative = combatInitiative;
        combatInput.Mode = mode;
        combatInput.InventoryMenu = inventoryMenu;
        combatInput.StatPanel = statPanel;

        spawner.WorldData = worldFactory;
        spawner.BattlefieldData = battlefield;
        spawner.WorldMobParent = worldMobs;
        spawner.BattlefieldMobParent = combatMobs;
        spawner.CombatObstacleParent = obstacles;
        spawner.WorldInitiativeOrder = worldInitiative;
        spawner.CombatInitiativeOrder = combatInitiative;
        spawner.Mode = mode;
        spawner.PlayerCombatPanel = playerPanel;
        spawner.MobCombatPanel = mobPanel;
        spawner.FovControler = fov;
        spawner.MoveSound = moveSound;
        spawner.RoughSound = roughSound;
        spawner.AttackSwingSound = swingSound;
        spawner.AttackHitSound = hitSound;
        spawner.KillSound = killSound;
        spawner.BlockedSound = blockedSound;
        spawner.DebugTilemap = debugTilemap;
        // The debug overlay reuses the Hex tile made for the FOV.
        spawner.DebugTile = fov.HexBp;

        mode.WorldParent = world;
        mode.CombatData = battlefield;
        mode.CombatMobParent = combatMobs;
        mode.CombatObstaclesParent = obstacles;
        mode.CombatInitiative = combatInitiative;
        mode.WorldInitiative = worldInitiative;
        mode.Campfire = campfire.gameObject;
        mode.EncounterGen = spawner;
        mode.PlayerCombatPanel = playerPanel;
        mode.MobCombatPanel = mobPanel;
        mode.MusicControl = music;
        mode.GameOverHolder = gameOverHolder.transform;
        mode.WorldInput = worldInput;
        mode.SaveControl = save;

        save.WorldData = worldFactory;
        save.WorldMobList = worldMobs;
        save.EncounterSpawner = spawner;
        save.WorldInitiative = worldInitiative;
        save.CharacterFactory = characterFactory;
        save.WorldInput = worldInput;
        save.LoadGamePanel = loadDialog;
        save.LoadConfirmation = loadConfirm;
        save.MainMenuPanel = mainMenu;
        save.GameTitle = title;
        save.TipsContainer = tips.gameObject;
        // InputController and WorldInput both receive the same WorldInputControl.
        save.InputController = worldInput;
        save.CombatMobList = combatMobs;
        save.CharacterBp = characterBp;

        characterFactory.PlayerPartyBp = partyBp;
        characterFactory.PlayerCharacterBp = characterBp;
        characterFactory.WorldGrid = worldGrid;
        characterFactory.WorldData = worldFactory;
        characterFactory.BattlefieldData = battlefield;
        characterFactory.WorldMobParent = worldMobs;
        characterFactory.BattlefieldMobParent = combatMobs;
        characterFactory.CombatObstacleParent = obstacles;
        characterFactory.WorldInitiative = worldInitiative;
        characterFactory.CombatInitiative = combatInitiative;
        characterFactory.Mode = mode;
        characterFactory.PlayerCombatPanel = playerPanel;
        characterFactory.MobCombatPanel = mobPanel;
        characterFactory.MoveSound = moveSound;
        characterFactory.RoughSound = roughSound;
        characterFactory.BlockedSound = blockedSound;
        characterFactory.DamageSound = hitSound;
        characterFactory.AttackSound = swingSound;
        characterFactory.KillSound = killSound;
        characterFactory.FovControl = fov;
        characterFactory.TokenFactory = doll;
        characterFactory.AttributeSelectMenu = attributeSelect;
        characterFactory.InputController = worldInput;

        mainMenuControl.WorldData = worldFactory;
        mainMenuControl.PlayerFactory = characterFactory;
        mainMenuControl.WorldMobParent = worldMobs;
        mainMenuControl.WorldInitiative = worldInitiative;
        mainMenuControl.ThisMenu = mainMenu;
        mainMenuControl.InputConfigMenu = inputConfig;
        mainMenuControl.Title = title;
        mainMenuControl.MusicCtl = music;
        mainMenuControl.TipsContainer = tips.gameObject;
        mainMenuControl.SoundConfigMenu = soundConfig;
        // The indices follow the volumeNames order: 0 is Master, 1 is Music and 2 is Effects.
        mainMenuControl.MasterVolumeCtl = volumes[0];
        mainMenuControl.MusicVolumeCtl = volumes[1];
        mainMenuControl.EffectsVolumeCtl = volumes[2];
        mainMenuControl.LoadConfirmDialog = loadConfirm;
        mainMenuControl.SaveGameDialog = saveDialog;
    }

    private static GameObject _make(string name, Transform parent, params Type[] components)
    {
        // The constructor adds the components in the order given, which lets MainMenu's
        // MainMenuControl come before the MenuControl that _menu adds later.
        var go = new GameObject(name, components);
        // A null parent leaves the object at the scene root.
        go.transform.SetParent(parent);
        return go;
    }

    private static T _add<T>(string name, Transform parent) where T : Component
    {
        // Makes an object holding only the one component, plus its default Transform.
        return _make(name, parent, typeof(T)).GetComponent<T>();
    }

    private static Text _text(string name, Transform parent)
    {
        return _make(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
    }

    /// <summary>A sound effect with a blank clip of the given length.</summary>
    private static AudioSource _sound(string name, Transform parent, float seconds = 0.2f)
    {
        AudioSource source = _add<AudioSource>(name, parent);
        // The sample count is seconds times EngineLoop.SampleRate, truncated, in mono. At a rate
        // of 44100, the 0.2 s default gives 8820 samples.
        source.clip = AudioClip.Create(name, (int)(seconds * EngineLoop.SampleRate), 1, EngineLoop.SampleRate, false);
        return source;
    }

    /// <summary>A transparent placeholder sprite.</summary>
    private static Sprite _sprite(string name, int width = 32, int height = 32)
    {
        // Every pixel is set to Color.clear, and the sprite covers the whole texture with its
        // pivot at the centre; the default size is 32 by 32.
        var texture = new Texture2D(width, height) { name = name };
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++) texture.SetPixel(x, y, Color.clear);
        }
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    private static Tile _tile(string name)
    {
        // The Tile is created by type name and then given a blank sprite named after it.
        var tile = ScriptableObject.CreateInstance("Tile") as Tile;
        tile.name = name;
        tile.sprite = _sprite(name);
        return tile;
    }

    private static Grid _hexGrid(GameObject gridObj)
    {
        Grid grid = gridObj.GetComponent<Grid>();
        grid.cellSize = CellSize;
        // Both grids pass through here, so the world and the combat map share one cell size and
        // one YXZ swizzle.
        grid.cellSwizzle = GridLayout.CellSwizzle.YXZ;
        return grid;
    }

    /// <summary>A text menu; its options run the actions added with _action, in order.</summary>
    private static MenuControl _menu(GameObject menuObj, AudioSource selectSound, string title, params string[] options)
    {
        MenuControl menu = menuObj.AddComponent<MenuControl>();
        // The title and options texts are named after the menu object, so MainMenu gets
        // MainMenuTitle and MainMenuOptions.
        menu.MenuTitleObj = _text(menuObj.name + "Title", menu.transform);
        menu.MenuOptionObj = _text(menuObj.name + "Options", menu.transform);
        menu.MenuTitle = title;
        menu.OptionTextList.AddRange(options);
        menu.MenuSelectSound = selectSound;
        return menu;
    }

    private static void _action(MenuControl menu, UnityAction action)
    {
        // Each action gets its own UnityEvent, so its index in StaticActionList is the order in
        // which _action was called on that menu.
        var menuEvent = new UnityEvent();
        menuEvent.AddListener(action);
        menu.StaticActionList.Add(menuEvent);
    }

    /// <summary>A text dialog; with no accept event, Return closes it.</summary>
    private static MessageDisplayControl _dialog(string name, Transform parent, string body)
    {
        MessageDisplayControl dialog = _make(name, parent, typeof(RectTransform), typeof(MessageDisplayControl)).GetComponent<MessageDisplayControl>();
        // The body text is a child named after the dialog plus Text.
        dialog.BodyTextArea = _text(name + "Text", dialog.transform);
        dialog.BodyTextArea.text = body;
        return dialog;
    }

    private static InputField _inputField(string name, Transform parent)
    {
        InputField field = _make(name, parent, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
        // The field draws with a child Text that _text makes for it.
        field.textComponent = _text(name + "Text", field.transform);
        return field;
    }

    /// <summary>The ten save slots, a to j, of the save or load dialog.</summary>
    private static List<InputField> _fileFields(string name, MessageDisplayControl dialog, SaveMenuController saveMenu, LoadMenuController loadMenu)
    {
        var fields = new List<InputField>();
        // Letters A through J inclusive give ten fields, for example SaveSlotA to SaveSlotJ. In
        // the calls shown, exactly one of saveMenu and loadMenu is non-null.
        for (char letter = 'A'; letter <= 'J'; letter++)
        {
            InputField field = _inputField(name + letter, dialog.transform);
            SaveInputFieldControl control = field.gameObject.AddComponent<SaveInputFieldControl>();
            control.MsgCtl = dialog;
            control.SaveCtl = saveMenu;
            control.LoadCtl = loadMenu;
            fields.Add(field);
        }
        return fields;
    }

    /// <summary>A pooled combat obstacle, hidden until deployed.</summary>
    private static ObstacleProperties _obstacle(string name, Transform pool, Transform mobParent, CombatHexGridFactory battlefield)
    {
        GameObject obstacleObj = _make(name, pool, typeof(SpriteRenderer), typeof(ObstacleProperties));
        ObstacleProperties obstacle = obstacleObj.GetComponent<ObstacleProperties>();
        obstacle.Renderer = obstacleObj.GetComponent<SpriteRenderer>();
        obstacle.BoulderSprite = _sprite("boulder");
        obstacle.RoughSprite = _sprite("rough");
        obstacle.CactusSprite = _sprite("cactus");
        // The chained assignment gives the desert, plains and forest boulders one shared grey,
        // while ice gets its own colour.
        obstacle.BoulderDesertColor = obstacle.BoulderPlainsColor = obstacle.BoulderForestColor = new Color(0.5f, 0.5f, 0.5f);
        obstacle.BoulderIceColor = new Color(0.8f, 0.85f, 1f);
        obstacle.RoughDesertColor = obstacle.RoughPlainsColor = obstacle.RoughForestColor = new Color(0.3f, 0.5f, 0.1f);
        obstacle.RoughIceColor = new Color(0.9f, 0.9f, 0.9f);
        obstacle.CactusDesertColor = obstacle.CactusPlainsColor = obstacle.CactusForestColor = obstacle.CactusIceColor = new Color(0.2f, 0.6f, 0.2f);
        obstacle.MobParent = mobParent;
        obstacle.ObstacleParent = pool;
        obstacle.MapData = battlefield;
        obstacleObj.SetActive(false);
        return obstacle;
    }

    /// <summary>A blueprint for one fighter on the combat grid, with its hit effects.</summary>
    private static GameObject _combatant(string name, params Type[] mover)
    {
        GameObject fighter = _make(name, null, typeof(SpriteRenderer), typeof(CombatStats), typeof(Inventory), typeof(Squish), typeof(CombatHitBahaviour));
        // Mover types are added after the shared components, in the order passed.
        Array.ForEach(mover, type => fighter.AddComponent(type));
        fighter.GetComponent<SpriteRenderer>().sprite = _sprite(name);
        // Each fighter gets a child Feedback text that its FeedbackText displays.
        fighter.AddComponent<FeedbackText>().DisplayText = _text("Feedback", fighter.transform);
        return fighter;
    }

    private static GameObject _mobBp(string name)
    {
        // Mob fighters get CombatMobMover and CombatMobAI before being handed to
        // EngineLoop.MakeAsset.
        return EngineLoop.MakeAsset(_combatant(name, typeof(CombatMobMover), typeof(CombatMobAI)));
    }

    /// <summary>A wandering group on the world map; combat spawns its boss and mooks.</summary>
    private static GameObject _encounterBp(string name, GameObject boss, GameObject mook)
    {
        GameObject encounter = _make(name, null, typeof(SpriteRenderer), typeof(WorldMobAI), typeof(WorldMobMover), typeof(MobPartyFactory), typeof(Squish));
        encounter.GetComponent<SpriteRenderer>().sprite = _sprite(name);
        // The AI moves through the WorldMobMover on the same object.
        encounter.GetComponent<WorldMobAI>().MoveEngine = encounter.GetComponent<WorldMobMover>();
        MobPartyFactory party = encounter.GetComponent<MobPartyFactory>();
        party.BossBp = boss;
        // The mook list holds a single blueprint.
        party.MookBpList = new List<GameObject> { mook };
        return EngineLoop.MakeAsset(encounter);
    }
}
