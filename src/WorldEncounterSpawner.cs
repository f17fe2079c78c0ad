/*
 * Spawns wandering monster parties on the world map and wires each instance to the scene objects
 * it needs. CheckForWanderingMonsters applies a population cap and a random roll, then
 * SpawnRandomEncounter runs. That method picks a prefab from EncounterTable, places it on a
 * walkable cell on a ring just outside the player's view distance, and links its AI, mover and
 * party components. SpawnSerializedEncoutner rebuilds a saved encounter the same way but takes its
 * position from the save data. Each spawned party is parented under WorldMobParent and queued into
 * the world initiative order only after all its links are set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class WorldEncounterSpawner:MonoBehaviour
{
    [Header("Set on instance")]
    public WorldFactory WorldData;
    public CombatHexGridFactory BattlefieldData;
    public Transform WorldMobParent;
    public Transform BattlefieldMobParent;
    public Transform CombatObstacleParent;
    public InitiativeTracker WorldInitiativeOrder;
    public InitiativeTracker CombatInitiativeOrder;
    public ModeSwitcher Mode;
    public Text PlayerCombatPanel;
    public Text MobCombatPanel;
    public Fov FovControler;

    [Header("Configure on instance")]
    public int MaxMobs = 10;
    /// <summary>
    /// Chance per CheckForWanderingMonsters call. The default 1/6 spawns on about one call in six.
    /// </summary>
    public float SpawnChance = 1f / 6f;

    [Header("Sounds")]
    public AudioSource MoveSound;
    public AudioSource RoughSound;
    public AudioSource AttackSwingSound;
    public AudioSource AttackHitSound;
    public AudioSource KillSound;
    public AudioSource BlockedSound;

    public List<GameObject> EncounterTable;

    [Header("Debug")]
    public Tilemap DebugTilemap;
    public Tile DebugTile;

    public bool IsSpawnsDisabled;

    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Midpoint circle: walks one octant from (0, radius) while x stays at or below y, and mirrors
    /// each step into eight points. The list can hold duplicates. For radius 1 it has 16 entries,
    /// the reflections of (0, 1) and (1, 0), covering four cells four times each.
    /// </summary>
    public static List<Vector2Int> BresenhamsCircle(Vector2Int center, int radius)
    {
        int x = 0;
        int y = radius;
        // For radius r the decision value starts at 3 - 2r. A positive value steps y one cell
        // inward before the next point.
        int d = 3 - (2 * radius);

        List<Vector2Int> pointList = _getCirclePoints(center, new Vector2Int(x, y));

        // Stops after the octant boundary is crossed, so the last mirrored step may sit one cell
        // past the diagonal. The updates are 4 * (x - y) + 10 and 4 * x + 6 on the previous point,
        // written here with x and y already stepped.
        while (y >= x)
        {
            x++;

            if (d > 0)
            {
                y--;
                d = d + (4 * (x - y)) + 2;
            }
            else
            {
                d = d + (4 * x) + 2;
            }

            List<Vector2Int> newPointList = _getCirclePoints(center, new Vector2Int(x, y));
            pointList.AddRange(newPointList);
        }

        return pointList;
    }

    /// <summary>
    /// Returns the eight reflections of one octant offset.
    /// </summary>
    private static List<Vector2Int> _getCirclePoints(Vector2Int center, Vector2Int offset)
    {
        List<Vector2Int> pointList = new List<Vector2Int>();
        pointList.Add(new Vector2Int(center.x + offset.x, center.y + offset.y));
        pointList.Add(new Vector2Int(center.x - offset.x, center.y + offset.y));
        pointList.Add(new Vector2Int(center.x + offset.x, center.y - offset.y));
        pointList.Add(new Vector2Int(center.x - offset.x, center.y - offset.y));
        pointList.Add(new Vector2Int(center.x + offset.y, center.y + offset.x));
        pointList.Add(new Vector2Int(center.x - offset.y, center.y + offset.x));
        pointList.Add(new Vector2Int(center.x + offset.y, center.y - offset.x));
        pointList.Add(new Vector2Int(center.x - offset.y, center.y - offset.x));

        return pointList;
    }

    public void CheckForWanderingMonsters()
    {
        // Subtracts one for the player party, which _getPlayerBoardCoord expects to find among
        // these same children. With MaxMobs 10, no spawn happens once there are 11 children.
        if (this.WorldMobParent.childCount - 1 >= this.MaxMobs)
        {
            return;
        }

        // Random.value can return both 0 and 1, so a SpawnChance of 1 always passes.
        if (!(Random.value <= this.SpawnChance))
        {
            return;
        }

        this.SpawnRandomEncounter();
    }

    /// <summary>
    /// Spawns without the cap or roll of CheckForWanderingMonsters. Only an empty table or
    /// IsSpawnsDisabled stops it early.
    /// </summary>
    public void SpawnRandomEncounter()
    {
        if (this.EncounterTable.Count == 0)
        {
            return;
        }

        if (this.IsSpawnsDisabled)
        {
            return;
        }

        // Create new mobile prefab in game.
        int pickedIndex = Random.Range(0, this.EncounterTable.Count);
        GameObject blueprintMob = this.EncounterTable[pickedIndex];
        GameObject newEncounter = Instantiate(blueprintMob);

        // Link AI.
        WorldMobAI aiComp = newEncounter.GetComponent<WorldMobAI>();
        aiComp.WorldData = this.WorldData;
        aiComp.Mode = this.Mode;
        // Aggro range is half the view distance, rounded by Mathf.RoundToInt to the even integer
        // on ties, and at least 3. ViewDistance 9 gives 4.5, then 4. ViewDistance 5 gives 2.5,
        // then 2, raised to 3.
        aiComp.AgroRange = Mathf.RoundToInt(this.FovControler.ViewDistance / 2f);
        if (aiComp.AgroRange < 3)
        {
            aiComp.AgroRange = 3;
        }

        // Find spawn point.
        bool isOk = false;
        // The instance already exists at this point, so when no walkable cell is found it is
        // destroyed rather than left unplaced.
        Vector2Int spawnPoint = this._getRandomMapLocation(aiComp, out isOk);
        if (!isOk)
        {
            Destroy(newEncounter);
            return;
        }

        Vector3 worldSpace = this.WorldData.GetWorldPosOfTile(spawnPoint);
        // Forces z to 0 whatever z the grid returns for the cell center.
        worldSpace = new Vector3(worldSpace.x, worldSpace.y, 0f);

        // Position mobile in game world.
        newEncounter.name = blueprintMob.name;
        newEncounter.transform.parent = this.WorldMobParent;
        newEncounter.transform.position = worldSpace;

        // Link mover.
        WorldMobMover moveComp = newEncounter.GetComponent<WorldMobMover>();
        moveComp.WorldData = this.WorldData;
        moveComp.Mode = this.Mode;
        moveComp.WorldInitiative = this.WorldInitiativeOrder;
        // The mover's board coordinate comes from the chosen cell, not from the transform
        // position.
        moveComp.CurrentBoardCoord = spawnPoint;

        // Link to party.
        MobPartyFactory mobPartyComp = newEncounter.GetComponent<MobPartyFactory>();
        moveComp.MobParty = mobPartyComp;
        aiComp.MobParty = mobPartyComp;
        mobPartyComp.AttackHitSound = this.AttackHitSound;
        mobPartyComp.AttackSwingSound = this.AttackSwingSound;
        mobPartyComp.BattlefieldData = this.BattlefieldData;
        mobPartyComp.BattlefieldMobParent = this.BattlefieldMobParent;
        mobPartyComp.BlockedSound = this.BlockedSound;
        mobPartyComp.CombatInitiativeOrder = this.CombatInitiativeOrder;
        mobPartyComp.CombatObstacleParent = this.CombatObstacleParent;
        mobPartyComp.KillSound = this.KillSound;
        mobPartyComp.MobCombatPanel = this.MobCombatPanel;
        mobPartyComp.Mode = this.Mode;
        mobPartyComp.MoveSound = this.MoveSound;
        mobPartyComp.PlayerCombatPanel = this.PlayerCombatPanel;
        mobPartyComp.RoughSound = this.RoughSound;

        // Queued last, once every reference on the AI, mover and party is set.
        this.WorldInitiativeOrder.Enqueue(newEncounter);
    }

    /// <summary>
    /// Rebuilds a saved encounter. The prefab is looked up by EncounterName, and the saved board
    /// coordinate and world position are used as given. There is no cap, roll, IsSpawnsDisabled or
    /// terrain check. The linking steps match SpawnRandomEncounter.
    /// </summary>
    public void SpawnSerializedEncoutner(EncounterSaveData dataObj)
    {
        // Create new mobile prefab in game from template.
        GameObject blueprintMob = this._getEncounterBp(dataObj.EncounterName);
        GameObject newEncounter = Instantiate(blueprintMob);

        // Link AI comp to level.
        WorldMobAI aiComp = newEncounter.GetComponent<WorldMobAI>();
        aiComp.WorldData = this.WorldData;
        aiComp.Mode = this.Mode;
        aiComp.AgroRange = Mathf.RoundToInt(this.FovControler.ViewDistance / 2f);
        if (aiComp.AgroRange < 3)
        {
            aiComp.AgroRange = 3;
        }

        // Find spawn point.
        Vector2Int spawnPoint = dataObj.BoardCoord;
        Vector3 worldSpace = dataObj.WorldPosition;

        // Position mobile in game world.
        newEncounter.name = blueprintMob.name;
        newEncounter.transform.parent = this.WorldMobParent;
        newEncounter.transform.position = worldSpace;

        // Link mover.
        WorldMobMover moveComp = newEncounter.GetComponent<WorldMobMover>();
        moveComp.WorldData = this.WorldData;
        moveComp.Mode = this.Mode;
        moveComp.WorldInitiative = this.WorldInitiativeOrder;
        moveComp.CurrentBoardCoord = spawnPoint;

        // Link party to instance.
        MobPartyFactory mobPartyComp = newEncounter.GetComponent<MobPartyFactory>();
        moveComp.MobParty = mobPartyComp;
        aiComp.MobParty = mobPartyComp;
        mobPartyComp.AttackHitSound = this.AttackHitSound;
        mobPartyComp.AttackSwingSound = this.AttackSwingSound;
        mobPartyComp.BattlefieldData = this.BattlefieldData;
        mobPartyComp.BattlefieldMobParent = this.BattlefieldMobParent;
        mobPartyComp.BlockedSound = this.BlockedSound;
        mobPartyComp.CombatInitiativeOrder = this.CombatInitiativeOrder;
        mobPartyComp.CombatObstacleParent = this.CombatObstacleParent;
        mobPartyComp.KillSound = this.KillSound;
        mobPartyComp.MobCombatPanel = this.MobCombatPanel;
        mobPartyComp.Mode = this.Mode;
        mobPartyComp.MoveSound = this.MoveSound;
        mobPartyComp.PlayerCombatPanel = this.PlayerCombatPanel;
        mobPartyComp.RoughSound = this.RoughSound;

        this.WorldInitiativeOrder.Enqueue(newEncounter);
    }

    /// <summary>
    /// Returns a bare copy of a random table entry, or null for an empty table. The copy is not
    /// parented, linked or queued, and IsSpawnsDisabled is not consulted.
    /// </summary>
    public GameObject GetEncounter()
    {
        if (this.EncounterTable.Count == 0)
        {
            return null;
        }

        // Create new mobile prefab in game.
        int pickedIndex = Random.Range(0, this.EncounterTable.Count);
        GameObject newEncounter = Instantiate(this.EncounterTable[pickedIndex]);
        return newEncounter;
    }

    /// <summary>
    /// Matches by exact prefab name. Spawned instances are renamed to their prefab's name, which
    /// drops the "(Clone)" suffix Instantiate adds, so an instance's name finds its prefab here.
    /// Returns null after logging when nothing matches.
    /// </summary>
    private GameObject _getEncounterBp(string name)
    {
        foreach (var item in this.EncounterTable)
        {
            if (item.name == name)
            {
                return item;
            }
        }

        Debug.LogError("Encounter BP for " + name + " was not found.");
        return null;
    }

    private void _drawDebugSpawnCircle(List<Vector2Int> pointList)
    {
        this.DebugTilemap.ClearAllTiles();
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = this.DebugTile.sprite;
        newTile.flags = this.DebugTile.flags;
        newTile.color = Color.red;

        for (int i = 0; i < pointList.Count; i++)
        {
            Vector3Int tileCoord = new Vector3Int(pointList[i].x, pointList[i].y, 0);
            this.DebugTilemap.SetTile(tileCoord, newTile);
        }
    }

    /// <summary>
    /// Returns the first child of WorldMobParent that carries a WorldPlayerMover, and throws when
    /// none does. Spawning therefore needs the player party under that parent.
    /// </summary>
    private Vector2Int _getPlayerBoardCoord()
    {
        foreach (Transform mobile in this.WorldMobParent)
        {
            WorldPlayerMover pcComp = mobile.GetComponent<WorldPlayerMover>();
            if (pcComp != null)
            {
                return pcComp.CurrentBoardCoord;
            }
        }

        throw new UnityException("Could not find Player party in world");
    }

    private Vector2Int _getRandomMapLocation(WorldMobAI aiComp, out bool isOk)
    {
        Vector2Int playerCoord = this._getPlayerBoardCoord();
        // Samples a ring one cell beyond the rounded view distance. ViewDistance 6 gives radius 7.
        int sampleRadius = Mathf.RoundToInt(this.FovControler.ViewDistance) + 1;
        List<Vector2Int> nearPlayerList = BresenhamsCircle(playerCoord, sampleRadius);

        GameConfiguration config = GameConfiguration.Instance;
        // Tries at most MaxMobMoveAttempts random ring entries. A cell counts only when its data
        // exists and its biome is not Sea, Mountains or Peaks. Duplicate ring entries make some
        // cells likelier to be drawn.
        for (int attempt = 0; attempt < config.MaxMobMoveAttempts; attempt++)
        {
            int rIndex = Random.Range(0, nearPlayerList.Count);
            Vector2Int nextCoord = nearPlayerList[rIndex];
            BiomeCellData nextCellData = this.WorldData.GetCellDataAtBoardCoord(nextCoord);
            if (nextCellData != null)
            {
                BiomeType biome = this.WorldData.GetCellBiome(nextCellData);
                bool isUnreachable = (biome == BiomeType.Sea) || (biome == BiomeType.Mountains) || (biome == BiomeType.Peaks);
                if (!isUnreachable)
                {
                    isOk = true;
                    return nextCoord;
                }
            }
        }

        // On this path the returned coordinate carries no meaning, so callers must check isOk
        // first.
        isOk = false;
        return new Vector2Int(0, 0);
    }

    private Vector2Int _getPlayerLocation()
    {
        foreach (Transform t in this.WorldMobParent)
        {
            WorldPlayerMover pcComp = t.GetComponent<WorldPlayerMover>();
            if (pcComp != null)
            {
                return pcComp.CurrentBoardCoord;
            }
        }

        throw new UnityException("Player not found in mob list??");
    }
}
