/*
 * Turns an obstacle object into a boulder, rough ground or cactus by setting its movement and
 * damage values, sprite and biome tint, then places it on a random free tile of the combat map.
 * DeployAsRandom picks the kind from a 1–10 roll weighted per biome, and each DeployAs method
 * fills the fields and calls _deployToCombatMap. That placement treats a tile as taken when any
 * direct child of MobParent or ObstacleParent sits on it, so both parents and MapData must be
 * assigned before any deploy call. If no free tile turns up, the object is deactivated instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ObstacleProperties : MonoBehaviour
{
    public bool BlocksMovement;

    /// <summary>
    /// DeployAsCactus sets Damage, DamageRolls and DamageSize to true, 1 and 6 and sets a message;
    /// the other kinds set Damage false and both numbers to 0.
    /// </summary>
    public bool Damage;
    public bool SlowsMovement;

    public int DamageRolls;

    public int DamageSize;

    public string DamageMessage;

    /// <summary>
    /// Set to 2 by DeployAsRough and to 0 by the other kinds.
    /// </summary>
    public int SlowCost;

    [Header("Set on Blueprint")]
    public Sprite BoulderSprite;
    public Color BoulderDesertColor;
    public Color BoulderPlainsColor;
    public Color BoulderForestColor;
    public Color BoulderIceColor;

    public Sprite RoughSprite;
    public Color RoughDesertColor;
    public Color RoughPlainsColor;
    public Color RoughForestColor;
    public Color RoughIceColor;

    public Sprite CactusSprite;
    public Color CactusDesertColor;
    public Color CactusPlainsColor;
    public Color CactusForestColor;
    public Color CactusIceColor;

    /// <summary>
    /// Every deploy method writes its color and sprite here, so it must be assigned before any
    /// deploy call.
    /// </summary>
    public SpriteRenderer Renderer;

    [Header("Set on Instance")]
    public Transform MobParent;
    public Transform ObstacleParent;

    public CombatHexGridFactory MapData;

    public bool IsCampfire;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }


    /// <summary>
    /// Random.Range with int bounds excludes the max, so selector runs from 1 to 10 and each value
    /// has a 10% chance. For example, in Desert 1–5 gives cactus (50%), 6–9 gives boulder (40%) and
    /// 10 gives rough (10%). A biome with no case here deploys nothing and leaves the object as it
    /// was.
    /// </summary>
    public void DeployAsRandom(BiomeType biome)
    {
        int selector = Random.Range(1, 11);
        switch (biome)
        {
            case BiomeType.Desert:
                if (selector <= 5)
                {
                    DeployAsCactus(biome);
                }
                else if (selector <= 9)
                {
                    DeployAsBoulder(biome);
                }
                else
                {
                    DeployAsRough(biome);
                }
                break;
            case BiomeType.Forest:
                // Forest gives 80% rough, 10% cactus and 10% boulder.
                if (selector <= 8)
                {
                    DeployAsRough(biome);
                }
                else if (selector <= 9)
                {
                    DeployAsCactus(biome);
                }
                else
                {
                    DeployAsBoulder(biome);
                }
                break;
            case BiomeType.Mountains:
                // Mountains gives 70% boulder and 30% rough; Peaks is always boulder and Swamp is
                // always rough.
                if (selector <= 7)
                {
                    DeployAsBoulder(biome);
                }
                else
                {
                    DeployAsRough(biome);
                }
                break;
            case BiomeType.Peaks:
                DeployAsBoulder(biome);
                break;
            case BiomeType.Plains:
                // Plains gives 50% rough, 40% boulder and 10% cactus.
                if (selector <= 5)
                {
                    DeployAsRough(biome);
                }
                else if (selector <= 9)
                {
                    DeployAsBoulder(biome);
                }
                else
                {
                    DeployAsCactus(biome);
                }
                break;
            case BiomeType.Swamp:
                DeployAsRough(biome);
                break;
            case BiomeType.Tundra:
                // Tundra gives 30% rough, 60% boulder and 10% cactus.
                if (selector <= 3)
                {
                    DeployAsRough(biome);
                }
                else if (selector <= 9)
                {
                    DeployAsBoulder(biome);
                }
                else
                {
                    DeployAsCactus(biome);
                }
                break;
        }
    }

    public void DeployAsBoulder(BiomeType biome)
    {
        BlocksMovement = true;
        Damage = false;
        SlowsMovement = false;

        DamageRolls = 0;
        DamageSize = 0;
        SlowCost = 0;
        Renderer.color = _selectBoulderColor(biome);
        Renderer.sprite = BoulderSprite;
        _deployToCombatMap();
    }

    public void DeployAsRough(BiomeType biome)
    {
        BlocksMovement = false;
        Damage = false;
        SlowsMovement = true;

        DamageRolls = 0;
        DamageSize = 0;
        SlowCost = 2;
        Renderer.color = _selectRoughColor(biome);
        Renderer.sprite = RoughSprite;
        _deployToCombatMap();
    }

    public void DeployAsCactus(BiomeType biome)
    {
        BlocksMovement = true;
        Damage = true;
        SlowsMovement = false;

        DamageRolls = 1;
        DamageSize = 6;
        DamageMessage = "Ouch!";
        SlowCost = 0;

        Renderer.color = _selectCactusColor(biome);
        Renderer.sprite = CactusSprite;
        _deployToCombatMap();
    }

    /// <summary>
    /// Swamp shares the forest tint and Peaks shares Tundra's ice tint; Mountains and any other
    /// biome fall through to the plains tint. The rough and cactus selectors below map biomes the
    /// same way.
    /// </summary>
    private Color _selectBoulderColor(BiomeType biome)
    {
        switch (biome)
        {
            case BiomeType.Desert:
                return BoulderDesertColor;
            case BiomeType.Forest:
                return BoulderForestColor;
            case BiomeType.Peaks:
                return BoulderIceColor;
            case BiomeType.Swamp:
                return BoulderForestColor;
            case BiomeType.Tundra:
                return BoulderIceColor;
            default:
                return BoulderPlainsColor;
        }
    }

    private Color _selectRoughColor(BiomeType biome)
    {
        switch (biome)
        {
            case BiomeType.Desert:
                return RoughDesertColor;
            case BiomeType.Forest:
                return RoughForestColor;
            case BiomeType.Peaks:
                return RoughIceColor;
            case BiomeType.Swamp:
                return RoughForestColor;
            case BiomeType.Tundra:
                return RoughIceColor;
            default:
                return RoughPlainsColor;
        }
    }

    private Color _selectCactusColor(BiomeType biome)
    {
        switch (biome)
        {
            case BiomeType.Desert:
                return CactusDesertColor;
            case BiomeType.Forest:
                return CactusForestColor;
            case BiomeType.Peaks:
                return CactusIceColor;
            case BiomeType.Swamp:
                return CactusForestColor;
            case BiomeType.Tundra:
                return CactusIceColor;
            default:
                return CactusPlainsColor;
        }
    }

    private void _deployToCombatMap()
    {
        // The tile packs the row into x and the column into y, and _searchParentForOccupied
        // compares it directly with the result of GetTileCoordsAtPosition.
        int row = Random.Range(0, MapData.BattlefieldHeight);
        int col = Random.Range(0, MapData.BattlefieldWidth);
        Vector2Int tile = new Vector2Int(row, col);

        // The loop makes seven passes, for i from 0 to 6, and each pass rerolls after an occupied
        // check. Up to eight tiles are therefore tried: the first pick plus seven rerolls, the
        // last of which is tested only by the check after the loop.
        int attempts = 6;
        for (int i = 0; i <= attempts; i++)
        {
            if (!_isTileOccupied(tile)) { break; }

            row = Random.Range(0, MapData.BattlefieldHeight);
            col = Random.Range(0, MapData.BattlefieldWidth);
            tile = new Vector2Int(row, col);
        }

        // The check is repeated because the loop can end on a freshly rolled tile it never tested.
        if (_isTileOccupied(tile))
        {
            Debug.Log("Failed to deploy");
            gameObject.SetActive(false);
        }
        else
        {
            Vector3 worldPos = MapData.GetWorldPosOfTile(tile);
            // The obstacle keeps its own z, so only its x and y move onto the tile.
            worldPos.z = transform.position.z;

            transform.position = worldPos;

            gameObject.SetActive(true);
        }
    }

    private bool _isTileOccupied(Vector2Int tile)
    {
        return _isTileOccupiedByMob(tile) || _isTileOccupiedByObstacle(tile);
    }

    private bool _isTileOccupiedByMob(Vector2Int tile)
    {
        return _searchParentForOccupied(tile, MobParent);
    }

    private bool _isTileOccupiedByObstacle(Vector2Int tile)
    {
        return _searchParentForOccupied(tile, ObstacleParent);
    }

    private bool _searchParentForOccupied(Vector2Int tile, Transform parent)
    {
        // Iterating a Transform visits only its direct children, inactive ones included, so an
        // obstacle deactivated after a failed deploy still marks the tile where it stands.
        foreach (Transform child in parent)
        {
            Vector3 worldPos = child.position;
            Vector2Int childTile = MapData.GetTileCoordsAtPosition(worldPos);
            if (childTile == tile)
            {
                return true;
            }
        }

        return false;

    }
}
