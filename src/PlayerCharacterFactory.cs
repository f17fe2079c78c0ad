/*
 * Builds the player's party and characters from two blueprints and wires each new object to the
 * scene objects it uses. CreateFirstPlayerParty runs the whole chain. It places a party on a
 * random start cell, creates an inactive character and adds it to the party, then queues the party
 * in world initiative and calls RunNextTurn. ReInitSavedCharacter does the same reference wiring
 * for characters loaded from a save. SetCharacterToken rebuilds a character's sprite from token
 * data and its inventory.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCharacterFactory : MonoBehaviour
{
    [Header("Blueprints - Set on blueprint or instance")]
    public GameObject PlayerPartyBp;
    public GameObject PlayerCharacterBp;
    [Header("Set on instance")]
    public Grid WorldGrid;
    public WorldFactory WorldData;
    public CombatHexGridFactory BattlefieldData;
    public Transform WorldMobParent;
    public Transform BattlefieldMobParent;
    public Transform CombatObstacleParent;
    public InitiativeTracker WorldInitiative;
    public InitiativeTracker CombatInitiative;
    public ModeSwitcher Mode;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;

    public AudioSource MoveSound;
    public AudioSource RoughSound;
    public AudioSource BlockedSound;
    public AudioSource DamageSound;
    public AudioSource AttackSound;
    public AudioSource KillSound;

    public Fov FovControl;

    public PaperDollFactory TokenFactory;
    public AttributeSelectMenuControl AttributeSelectMenu;
    public WorldInputControl InputController;

    public SpriteRenderer TestRend;
    public Sprite TestSprite;

    [Header("Script Set")]
    public string NewCharacterName = "Unnamed";

    /// <summary>
    /// The order matters. The input controller gets the party before its first character exists.
    /// The character is added before the party enters initiative, so the party already shows the
    /// leader's sprite when RunNextTurn is called.
    /// </summary>
    public GameObject CreateFirstPlayerParty()
    {
        GameObject firstParty = CreateEmptyPlayerParty();
        InputController.SetPlayerParty(firstParty);

        GameObject firstCharacter = CreateNewCharacter();
        firstParty.GetComponent<PlayerPartyControl>().AddPartyMember(firstCharacter);

        WorldInitiative.Enqueue(firstParty);
        WorldInitiative.RunNextTurn();

        return firstParty;
    }

    public GameObject CreateEmptyPlayerParty()
    {
        // The board cell becomes a cell with z 0 and then the world position of that cell's
        // centre. The same cell is stored on the mover as CurrentBoardCoord, so the board
        // coordinate and the transform agree.
        Vector2Int startCell = FindValidStartingCell();
        Vector3Int startingPos = new Vector3Int(startCell.x, startCell.y, 0);
        Vector3 worldStartPos = WorldGrid.GetCellCenterWorld(startingPos);

        GameObject playerPartyObj = Instantiate(PlayerPartyBp);
        playerPartyObj.name = "Player Party";
        playerPartyObj.transform.parent = WorldMobParent;
        playerPartyObj.transform.position = worldStartPos;

        // The party's mover and control get their scene references here, and the mover also gets a
        // reference to the party control.
        WorldPlayerMover playerMover = playerPartyObj.GetComponent<WorldPlayerMover>();
        playerMover.WorldData = WorldData;
        playerMover.Mode = Mode;
        playerMover.WorldInitiative = WorldInitiative;
        playerMover.MoveSound = MoveSound;
        playerMover.RoughSound = RoughSound;
        playerMover.BlockedSound = BlockedSound;
        playerMover.FovControl = FovControl;
        playerMover.CurrentBoardCoord = startCell;
       
        PlayerPartyControl partyCtl = playerPartyObj.GetComponent<PlayerPartyControl>();
        playerMover.PartyCtl = partyCtl;
        partyCtl.CombatInitiativeOrder = CombatInitiative;
        partyCtl.BattlefieldData = BattlefieldData;
        partyCtl.BattlefieldMobParent = BattlefieldMobParent;
        partyCtl.CombatObstacleParent = CombatObstacleParent;

        return playerPartyObj;
        
    }

    /// <summary>
    /// Creates an inactive character. Its combat mover is wired to the shared battlefield,
    /// initiative, panels and sounds. Its stats get four aspects, three items are equipped, and its
    /// sprite is built from token data taken from TokenFactory.
    /// </summary>
    public GameObject CreateNewCharacter()
    {
        GameObject playerCharacter = Instantiate(PlayerCharacterBp);
        playerCharacter.name = NewCharacterName;
        
        CombatPlayerMover mover = playerCharacter.GetComponent<CombatPlayerMover>();
        mover.BattlefieldData = BattlefieldData;
        mover.Mode = Mode;        
        mover.CombatInitiative = CombatInitiative;
        mover.PlayerCombatPanel = PlayerCombatPanel;
        mover.MobCombatPanel = MobCombatPanel;

        mover.MoveSound = MoveSound;
        mover.RoughSound = RoughSound;
        mover.BlockedSound = BlockedSound;
        mover.DamageSound = DamageSound;
        mover.AttackSound = AttackSound;
        mover.KillSouund = KillSound;

        CombatStats stats = playerCharacter.GetComponent<CombatStats>();
        mover.PlayerStats = stats;
        // The order of aspects matters. The positive aspect is chosen from the attribute picked in
        // the menu. The negative one is chosen from the whole AspectList, which by then holds
        // Punch, the picked attribute and the positive aspect.
        stats.AddAttribute(AspectFactory.CreatePunch());        
        Aspect newAttr = AttributeSelectMenu.GetSelectedAttribute();
        stats.AddAttribute(newAttr);
        Aspect posAspect = AspectFactory.ChoosePositiveStartingAspect(newAttr);
        stats.AddAttribute(posAspect);
        Aspect negAspect = AspectFactory.ChooseNegativeStartingAspect(stats.AspectList);
        stats.AddAttribute(negAspect);
        
        Inventory inv = playerCharacter.GetComponent<Inventory>();
        mover.Pack = inv;
        // These items are equipped before the sprite is built, so the inventory passed to
        // ConvertFromSaveData already holds all three.
        inv.EquipItem(AspectFactory.CreateShortsword());
        inv.EquipItem(AspectFactory.CreateShield());
        inv.EquipItem(AspectFactory.CreateLeatherArmor());

        TokenDataHolder dataHolder = playerCharacter.GetComponent<TokenDataHolder>();
        dataHolder.TokenData = TokenFactory.ConvertToSaveData();
        SetCharacterToken(playerCharacter, dataHolder.TokenData);
        Sprite designedToken = TokenFactory.ConvertFromSaveData(dataHolder.TokenData, inv);
        playerCharacter.GetComponent<SpriteRenderer>().sprite = designedToken;

        // The character is returned inactive. The sprite set above is what the party copies when
        // this character becomes its leader.
        playerCharacter.SetActive(false);
        return playerCharacter;
    }

    /// <summary>
    /// Stores the token data on the TokenDataHolder and replaces the SpriteRenderer's sprite with
    /// one built from that data and the Inventory. The character needs all three components.
    /// </summary>
    public void SetCharacterToken(GameObject playerCharacter, CharacterTokenSaveData tokenData)
    {
        TokenDataHolder dataHolder = playerCharacter.GetComponent<TokenDataHolder>();
        Inventory inv = playerCharacter.GetComponent<Inventory>();
        dataHolder.TokenData = tokenData;
        Sprite designedToken = TokenFactory.ConvertFromSaveData(dataHolder.TokenData, inv);
        playerCharacter.GetComponent<SpriteRenderer>().sprite = designedToken;

    }

    /// <summary>
    /// Sets the same scene references as CreateNewCharacter but adds no aspects and equips nothing,
    /// so stats and inventory stay as loaded. The sprite comes from the saved token data, and the
    /// character ends inactive.
    /// </summary>
    public void ReInitSavedCharacter(GameObject character, CharacterTokenSaveData tokenData)
    {
        CombatPlayerMover mover = character.GetComponent<CombatPlayerMover>();
        mover.BattlefieldData = BattlefieldData;
        mover.Mode = Mode;
        mover.CombatInitiative = CombatInitiative;
        mover.PlayerCombatPanel = PlayerCombatPanel;
        mover.MobCombatPanel = MobCombatPanel;

        mover.MoveSound = MoveSound;
        mover.RoughSound = RoughSound;
        mover.BlockedSound = BlockedSound;
        mover.DamageSound = DamageSound;
        mover.AttackSound = AttackSound;
        mover.KillSouund = KillSound;
        
        CombatStats stats = character.GetComponent<CombatStats>();
        mover.PlayerStats = stats;

        Inventory inv = character.GetComponent<Inventory>();
        mover.Pack = inv;

        TokenDataHolder dataHolder = character.GetComponent<TokenDataHolder>();
        dataHolder.TokenData = tokenData;
        SetCharacterToken(character, dataHolder.TokenData);
        Sprite designedToken = TokenFactory.ConvertFromSaveData(dataHolder.TokenData, inv);
        character.GetComponent<SpriteRenderer>().sprite = designedToken;

        character.SetActive(false);
    }

    /// <summary>
    /// Picks x and y each in 0..16 inclusive; Random.Range with ints excludes its upper bound,
    /// hence the +1. It rerolls while the cell's biome is Mountains, Desert, Peaks or Sea.
    /// </summary>
    private Vector2Int FindValidStartingCell()
    {
        Vector2Int startCoord = Vector2Int.zero;
        Vector2Int endCoord = new Vector2Int(16, 16);

        
        int yCoord = Random.Range(startCoord.y, endCoord.y + 1);
        int xCoord = Random.Range(startCoord.x, endCoord.x + 1);
        Vector2Int coordinates = new Vector2Int(xCoord, yCoord);
        BiomeCellData data = FindCellAtCoordinates(coordinates);
        BiomeType biome = WorldData.GetCellBiome(data);
        // After 256 rerolls in a row, the map is regenerated and redrawn, the counter returns to
        // zero, and rerolling goes on against the new map.
        int maxAttempts = 256;
        int regenAttempts = 0;
        while (biome == BiomeType.Mountains || biome == BiomeType.Desert || biome == BiomeType.Peaks || biome == BiomeType.Sea)
        {
            yCoord = Random.Range(startCoord.y, endCoord.y + 1);
            xCoord = Random.Range(startCoord.x, endCoord.x + 1);
            coordinates = new Vector2Int(xCoord, yCoord);
            data = FindCellAtCoordinates(coordinates);
            biome = WorldData.GetCellBiome(data);
            regenAttempts++;
            if (regenAttempts >= maxAttempts)
            {
                WorldData.GenerateNewWorldMap();
                WorldData.DrawWorldMap();
                regenAttempts = 0;
                // The cell is checked again on the new map.
                data = FindCellAtCoordinates(coordinates);
                biome = WorldData.GetCellBiome(data);
            }
        }
        return coordinates;
    }

    /// <summary>
    /// Generates a world map if none exists yet, so a lookup can run before any map has been made.
    /// </summary>
    private BiomeCellData FindCellAtCoordinates(Vector2Int coordinates)
    {
        if (WorldData.WorldMap == null)
        {
            WorldData.GenerateNewWorldMap();
        }
        return WorldData.GetCellDataAtBoardCoord(coordinates);
    }

    // Start is called before the first frame update
    void Start()
    {        
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
