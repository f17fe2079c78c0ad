/*
 * Builds the combat battlefield as a hex tilemap and answers coordinate questions about it.
 * BuildBattlefield first draws a random Perlin shade map, then creates a coloured tile for each
 * cell. The first half of the rows use the home biome and the rest the away biome, with three
 * anchor tiles added per side. Every tile is shaded, then the tilemap is painted and the camera
 * placed. The other methods need only CombatGrid and the dimensions: the nearest tile to a world
 * point, a bounds test, a hex's six neighbours and centre points.
 */
using System.Collections.Generic;
using UnityEngine.Tilemaps;
using UnityEngine;

public class CombatHexGridFactory : MonoBehaviour
{
    public Tilemap BattlefieldTileMap;
    public Grid CombatGrid;

    /// <summary>
    /// x ranges over BattlefieldHeight and y over BattlefieldWidth, so the default board holds 11 ×
    /// 12 = 132 tiles.
    /// </summary>
    public int BattlefieldHeight = 11;
    public int BattlefieldWidth = 12;

    /// <summary>
    /// Blueprints supply only sprite, transform and flags; tile colours come from
    /// GameConfiguration.
    /// </summary>
    public Tile SeaTileBp;
    public Tile PlainsTileBp;
    public Tile MountainTileBp;
    public Tile PeakTileBp;
    public Tile ForestTileBp;
    public Tile SwampTileBp;
    public Tile DesertTileBp;
    public Tile TundraTileBp;

    /// <summary>
    /// Both maps are indexed [x][y] and rebuilt on every BuildBattlefield call.
    /// </summary>
    private List<List<float>> _gradientMap;
    private List<List<Tile>> _baseTileMap;
    private List<float> row0;
    /// <summary>
    /// Neighbouring tiles sample noise points 0.1 apart, so shading changes gradually across the
    /// board.
    /// </summary>
    private float _noiseScale = 0.1f;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void BuildBattlefield(BiomeType awayBiome, BiomeType homeBiome)
    {
        // The shade map must exist first because _setTilemapValues reads it. ClearAllTiles then
        // removes the previous battle's tiles, including any outside the new size.
        _setGradientMapValues();
        _setTilemapValues(awayBiome, homeBiome);
        BattlefieldTileMap.ClearAllTiles();

        for (int x = 0; x < BattlefieldHeight; x++)
        {
            for (int y = 0; y < BattlefieldWidth; y++)
            {
                Tile tile = _baseTileMap[x][y];
                Vector3Int position = new Vector3Int(x, y, 0);
                BattlefieldTileMap.SetTile(position, tile);
            }
        }

        // Setup CameraPosition
        _setCameraPosition();
    }

    public Vector2Int GetTileCoordsAtPosition(Vector3 worldSpace)
    {
        // Compares against every tile centre; ties keep the earlier tile in x-major order, and a
        // point far outside the board snaps to the nearest edge tile. With a zero dimension the
        // loop never runs and (0, 0) is returned.
        Vector2Int closestTileCoords = new Vector2Int(0,0);
        
        float closestDistance = -1f;
        for (int x = 0; x < BattlefieldHeight; x++)
        {
            for (int y = 0; y < BattlefieldWidth; y++)
            {
                Vector2Int currentCoords = new Vector2Int(x, y);
                Vector3 tilePos = GetWorldPosOfTile(new Vector2Int(x, y));
                float distance = Vector3.Distance(worldSpace, tilePos);
                if (closestDistance == -1f || distance < closestDistance)
                {
                    closestDistance = distance;
                    closestTileCoords = currentCoords;
                }
            }
        }
        return closestTileCoords;
    }

    public Vector3 GetWorldPosOfTile(Vector2Int tileCoords)
    {
        Vector3Int tileLocation = new Vector3Int(tileCoords.x, tileCoords.y, 0);
        Vector3 tileCenterWorld = CombatGrid.GetCellCenterWorld(tileLocation);
        return tileCenterWorld;
    }

    public bool IsLocationOffMap(Vector2Int coordinates)
    {
        // Valid tiles have x from 0 to BattlefieldHeight - 1 and y from 0 to BattlefieldWidth - 1;
        // with the defaults, (11, 0) is off the map.
        return (coordinates.x < 0
             || coordinates.x > BattlefieldHeight - 1
             || coordinates.y < 0
             || coordinates.y > BattlefieldWidth - 1);
    }

    public List<Vector2Int> GetSurroundingTiles(Vector2Int origin)
    {
        List<Vector2Int> result = new List<Vector2Int>();

        // order in [-1 , 0 , 1]
        for (int i = -1; i <= 1; i += 1)
        {
            for (int j = -1; j <= 1; j += 1)
            {
                // skip the far corners (which do not physically touch)
                bool isBottomRightFar = i == 1 && j == -1;
                bool isTopRightFar = i == 1 && j == 1;
                bool isTopLeftFar = i == -1 && j == -1;
                bool isBottomLeftFar = i == -1 && j == 1;
                bool isFarCorner = false;
                // Rows alternate in an offset layout, so the parity of y decides which diagonal
                // pair is dropped. Odd origin (4, 3) keeps (3, 3), (4, 2), (4, 4), (5, 2), (5, 3)
                // and (5, 4). Even origin (4, 2) keeps (3, 1), (3, 2), (3, 3), (4, 1), (4, 3) and
                // (5, 2). In C# a negative odd y gives -1 here, which still counts as odd.
                if (origin.y % 2 != 0) // if on odd tile
                {
                    isFarCorner = isBottomLeftFar || isTopLeftFar;
                }
                else // if on even tile
                {
                    isFarCorner = isBottomRightFar || isTopRightFar;
                }

                if (isFarCorner) continue;

                // skip the origin
                if (i == 0 && j == 0) continue;

                // determine the spaces inside the width and height of the battlefield
                // NOTE: isOffMap accounts for the bottom and left edges.
                Vector2Int possibleNeighbor = new Vector2Int(origin.x + i, origin.y + j);
                bool tooHigh = possibleNeighbor.x > BattlefieldHeight;
                bool tooWide = possibleNeighbor.y > BattlefieldWidth;
                if (tooHigh || tooWide) continue;

                result.Add(possibleNeighbor);
            }

        }

        return result;
    }

    public Vector3 GetBattlefieldCenter()
    {
        // Mathf.RoundToInt rounds halves to the even integer. Height 11 gives RoundToInt(5.5) = 6
        // and width 12 gives 6 - 1 = 5, so the centre is tile (6, 5). A z of -0.1 puts the point
        // just in front of the tiles at z = 0, toward the camera at -10.
        int middleRowHeight = Mathf.RoundToInt(BattlefieldHeight * .5f);
        int middleRowWidth = Mathf.RoundToInt(BattlefieldWidth * 0.5f) - 1;
        Vector2Int halfwayPoint = new Vector2Int(middleRowHeight, middleRowWidth);
        Vector3 battlefieldCenter = GetWorldPosOfTile(halfwayPoint);
        battlefieldCenter.z = -0.1f;

        return battlefieldCenter;
    }

    public Vector3 GetHomeSideCenter()
    {
        // BattlefieldHeight / 3 is integer division: 11 / 3 = 3, and 3 × 0.5 = 1.5 rounds to 2.
        // That gives tile (2, 5), inside the home rows 0 to 4.
        int homeSideRowHeight = Mathf.RoundToInt(Mathf.RoundToInt(BattlefieldHeight / 3) * 0.5f);
        int middleRowWidth = Mathf.RoundToInt(BattlefieldWidth * 0.5f) - 1;
        Vector2Int halfwayPoint = new Vector2Int(homeSideRowHeight, middleRowWidth);

        Vector3 battlefieldCenter = GetWorldPosOfTile(halfwayPoint);
        battlefieldCenter.z = -0.1f;

        return battlefieldCenter;
    }

    private void _setCameraPosition()
    {
        // A fixed position that does not follow BattlefieldHeight or BattlefieldWidth; z = -10
        // keeps the camera in front of the tile layer.
        Vector3 target = new Vector3(5f, 5.25f, -10f);
        Camera.main.transform.position = target;
    }

    // Perlin noise biome generator
    private void _setTilemapValues(BiomeType awayBiome, BiomeType homeBiome)
    {
        _baseTileMap = new List<List<Tile>>();
        // Integer halving: 11 rows give halfHeight 5, so rows 0 to 4 use the home biome and rows 5
        // to 10 the away biome.
        int halfHeight = BattlefieldHeight / 2;

        int x = 0;
        int y = 0;
        float gradientShade = 0f;
        for (x = 0; x < BattlefieldHeight; x += 1)
        {
            _baseTileMap.Add(new List<Tile>());
            for (y = 0; y < BattlefieldWidth; y += 1)
            {
                Tile currentTile;

                // top side
                if (x < halfHeight)
                {
                    // Each cell gets its own Tile instance, so multiplying its colour by the shade
                    // touches no other cell. The shade colour has alpha 1, so tile transparency is
                    // unchanged.
                    currentTile = _getBiomeTile(homeBiome);
                } // bottom side
                else
                {
                    currentTile = _getBiomeTile(awayBiome);
                }

                gradientShade = _gradientMap[x][y];
                currentTile.color *= new Color(gradientShade, gradientShade, gradientShade);

                _baseTileMap[x].Add(currentTile);
            }
        }

        // Anchor points for each city

        // HOME SIDE
        x = halfHeight;
        // Home anchors go on the first away row (halfHeight) at columns 0, 2 and 3. Away anchors
        // go on the last home row at columns Width - 1, Width - 3 and Width - 4, which are 11, 9
        // and 8 by default. Each anchor is a fresh tile shaded once with the gradient value of the
        // cell it replaces. This needs a width of at least 4.
        y = 0;

        gradientShade = _gradientMap[x][y];
        _baseTileMap[x][y] = _getBiomeTile(homeBiome);
        _baseTileMap[x][y].color *= new Color(gradientShade, gradientShade, gradientShade);

        y = 2;
        gradientShade = _gradientMap[x][y];
        _baseTileMap[x][y] = _getBiomeTile(homeBiome);
        _baseTileMap[x][y].color *= new Color(gradientShade, gradientShade, gradientShade);

        y = 3;
        gradientShade = _gradientMap[x][y];
        _baseTileMap[x][y] = _getBiomeTile(homeBiome);
        _baseTileMap[x][y].color *= new Color(gradientShade, gradientShade, gradientShade);

        // AWAY SIDE
        x = halfHeight - 1;
        y = BattlefieldWidth - 1;

        gradientShade = _gradientMap[x][y];
        _baseTileMap[x][y] = _getBiomeTile(awayBiome);
        _baseTileMap[x][y].color *= new Color(gradientShade, gradientShade, gradientShade);

        y = BattlefieldWidth - 3;
        gradientShade = _gradientMap[x][y];
        _baseTileMap[x][y] = _getBiomeTile(awayBiome);
        _baseTileMap[x][y].color *= new Color(gradientShade, gradientShade, gradientShade);

        y = BattlefieldWidth - 4;
        gradientShade = _gradientMap[x][y];
        _baseTileMap[x][y] = _getBiomeTile(awayBiome);
        _baseTileMap[x][y].color *= new Color(gradientShade, gradientShade, gradientShade);
    }

    private Tile _getBiomeTile(BiomeType biome)
    {
        // NullBiome gets a black tile and any unlisted value a magenta one, both on the desert
        // sprite.
        switch (biome)
        {
            case BiomeType.Desert:
                return _generateDesertTile();
            case BiomeType.Forest:
                return _generateForestTile();
            case BiomeType.Mountains:
                return _generateMountainTile();
            case BiomeType.Peaks:
                return _generatePeaksTile();
            case BiomeType.Plains:
                return _generatePlainsTile();
            case BiomeType.Sea:
                return _generateSeaTile();
            case BiomeType.Swamp:
                return _generateSwampTile();
            case BiomeType.Tundra:
                return _generateTundraTile();
            case BiomeType.NullBiome:
                return _generateNullTile();
            default:
                return _generateErrorTile();
        }
    }

    private void _setGradientMapValues()
    {
        _gradientMap = new List<List<float>>();

        float highNumber = 1000f;

        Vector2Int origin = Vector2Int.zero;
        // Random.value lies between 0 and 1 inclusive, so each build samples from a new origin
        // between 0 and 1000 and the shading changes every battle.
        origin.x = System.Convert.ToInt32(Random.value * highNumber);
        origin.y = System.Convert.ToInt32(Random.value * highNumber);

        for (int x = 0; x < BattlefieldHeight; x += 1)
        {
            _gradientMap.Add(new List<float>());
            for (int y = 0; y < BattlefieldWidth; y += 1)
            {
                float xCoord = (origin.x + x) * _noiseScale;
                float yCoord = (origin.y + y) * _noiseScale;
                float sample = Mathf.PerlinNoise(xCoord, yCoord);

                // add a bit of contrast
                if (sample > 0.5)
                {
                    sample -= 0.05f;
                }
                else
                {
                    sample += 0.05f;
                }
                _gradientMap[x].Add(sample);
            }
        }

    }

    // ===========================
    // TILE GENERATORS
    // ===========================

    private Tile _generateSeaTile()
    {
        // Every generator creates a new Tile rather than handing out the blueprint. It copies the
        // blueprint's sprite, transform and flags and takes its colour from GameConfiguration.
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = SeaTileBp.sprite;
        newTile.transform = SeaTileBp.transform;
        newTile.flags = SeaTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.SeaTileColor;
        return newTile;
    }

    private Tile _generatePlainsTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = PlainsTileBp.sprite;
        newTile.transform = PlainsTileBp.transform;
        newTile.flags = PlainsTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.PlainsTileColor;
        return newTile;
    }

    private Tile _generateMountainTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = MountainTileBp.sprite;
        newTile.transform = MountainTileBp.transform;
        newTile.flags = MountainTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.MountainTileColor;
        return newTile;
    }

    private Tile _generatePeaksTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = PeakTileBp.sprite;
        newTile.transform = PeakTileBp.transform;
        newTile.flags = PeakTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.PeaksTileColor;
        return newTile;
    }

    private Tile _generateForestTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = ForestTileBp.sprite;
        newTile.transform = ForestTileBp.transform;
        newTile.flags = ForestTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.ForestTileColor;
        return newTile;
    }

    private Tile _generateSwampTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = SwampTileBp.sprite;
        newTile.transform = SwampTileBp.transform;
        newTile.flags = SwampTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.SwampTileColor;
        return newTile;
    }

    private Tile _generateTundraTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = TundraTileBp.sprite;
        newTile.transform = TundraTileBp.transform;
        newTile.flags = TundraTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.TrundraTileColor;
        return newTile;
    }

    private Tile _generateDesertTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = DesertTileBp.sprite;
        newTile.transform = DesertTileBp.transform;
        newTile.flags = DesertTileBp.flags;

        GameConfiguration gfc = GameConfiguration.Instance;

        newTile.color = gfc.DesertTileColor;
        return newTile;
    }

    private Tile _generateNullTile()
    {
        // Null and error tiles borrow the desert blueprint's sprite and set a fixed colour instead
        // of a configured one.
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = DesertTileBp.sprite;
        newTile.transform = DesertTileBp.transform;
        newTile.flags = DesertTileBp.flags;

        newTile.color = Color.black;
        return newTile;
    }

    private Tile _generateErrorTile()
    {
        Tile newTile = ScriptableObject.CreateInstance("Tile") as Tile;
        newTile.sprite = DesertTileBp.sprite;
        newTile.transform = DesertTileBp.transform;
        newTile.flags = DesertTileBp.flags;

        newTile.color = Color.magenta;
        return newTile;
    }
}
