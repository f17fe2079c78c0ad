/*
 * Holds the world board, turns its biome cells into tiles on a Tilemap, and converts between board
 * coordinates, grid cells and world positions. On Start it generates a board of chunks when none
 * is assigned, then draws all of it. DrawLocalArea redraws only the chunks around a given chunk.
 * Each drawn cell gets its own Tile, built from a per-biome template, colored from
 * GameConfiguration and darkened by the cell's height. The encounter spawner queries it for cell
 * data, biomes and tile positions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

public class WorldFactory : MonoBehaviour
{
    public GameBoard WorldMap;
    public Tilemap WorldTileMap;
    public Grid WorldGrid;
    public Tile SeaTileBp;
    public Tile PlainsTileBp;
    public Tile MountainTileBp;
    public Tile PeakTileBp;
    public Tile ForestTileBp;
    public Tile SwampTileBp;
    public Tile DesertTileBp;
    public Tile TundraTileBp;
    public Vector2Int LastKnownPcBoardCoord;

    /// <summary>
    /// Chunk radius for DrawLocalArea. A value of 1 draws a 3 by 3 block of chunks.
    /// </summary>
    public int DrawRange = 1;

    private void Start()
    {
        if (this.WorldMap == null)
        {
            this.GenerateNewWorldMap();
        }

        this.DrawWorldMap();
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Rounds halves away from zero, unlike Mathf.RoundToInt, which rounds them to the even
    /// integer. For -2.5: absolute value 2.5, fraction 0.5, ceiling 3, sign -1, giving -3. Likewise
    /// 2.5 gives 3, while 2.4 gives 2.
    /// </summary>
    public static int RoundToInt(float f)
    {
        float absFloat = Mathf.Abs(f);
        float absFloor = Mathf.Floor(absFloat);

        if(absFloat - absFloor >= 0.5f)
        {
            return (int)Mathf.Sign(f) * Mathf.CeilToInt(absFloat);
        }
        else
        {
            return (int)Mathf.Sign(f) * (int)absFloor;
        }
    }

    /// <summary>
    /// Movers keep their own board coordinate, so it is read from them first, the player mover
    /// before a mob mover. Other objects are located from their position through the chunk search.
    /// </summary>
    public Vector2Int GetBoardCoordOfObj(Transform obj)
    {
        WorldPlayerMover pcComp = obj.GetComponent<WorldPlayerMover>();
        WorldMobMover mobComp = obj.GetComponent<WorldMobMover>();
        if (pcComp != null)
        {
            return pcComp.CurrentBoardCoord;
        }
        else if (mobComp != null)
        {
            return mobComp.CurrentBoardCoord;
        }

        return this.GetBoardCoordsFromWorldPos(obj.position);
    }

    public void GenerateNewWorldMap()
    {
        // With mapSize 1, chunk coordinates run from -1 to 1 on both axes, giving nine chunks
        // around chunk (0, 0).
        int mapSize = 1;
        this.WorldMap = new GameBoard();

        for (int x = -mapSize; x < mapSize + 1; x++)
        {
            for (int y = -mapSize; y < mapSize + 1; y++)
            {
                Vector2Int chunkCoord = new Vector2Int(x, y);
                this.WorldMap.GenerateChunk(chunkCoord);
            }
        }
    }

    public List<Vector2Int> CalcSurroundingBoardCoords(Vector2Int origin)
    {
        return GameBoard.CalcSurroundingHexCoords(origin);
    }

    public TileBase GetTileAtCoords(Vector3Int coords)
    {
        return this.WorldTileMap.GetTile(coords);
    }

    public Vector2Int GetBoardCoordsFromWorldPos(Vector3 worldSpace)
    {
        // Picks the first chunk that claims the cell closest to the position. It throws when no
        // chunk does, so positions beyond the generated chunks cannot be converted.
        Chunk closestChunk = this.WorldMap.ChunkList.FirstOrDefault(chunk => chunk.IsContainsClosestCell(worldSpace, this.WorldGrid));
        if(closestChunk == null)
        {
            throw new UnityException("Searching chunk that doesn't exist.");
        }

        return closestChunk.GetClosestCell(worldSpace, this.WorldGrid).BoardCoord;
    }

    public BiomeCellData GetCellDataAtBoardCoord(Vector2Int coordinates)
    {
        // The encounter spawner treats a null result as a cell it cannot use.
        return this.WorldMap.GetCellDataAtBoardCoord(coordinates, true);
    }

    public bool IsCellGenerated(Vector2Int coordinates)
    {
        return this.WorldMap.IsCellGenerated(coordinates);
    }

    public Vector3 GetWorldPosOfTile(Vector3Int tileCoords)
    {
        return this.WorldGrid.GetCellCenterWorld(tileCoords);
    }

    /// <summary>
    /// Board coordinates are used directly as Tilemap cell coordinates at z 0, the same mapping
    /// _drawTile uses to place tiles.
    /// </summary>
    public Vector3 GetWorldPosOfTile(Vector2Int tileCoords)
    {
        Vector3Int tileCoord3 = new Vector3Int(tileCoords.x, tileCoords.y, 0);
        return this.GetWorldPosOfTile(tileCoord3);
    }

    public Vector3 GetSpawnPoint()
    {
        return Vector3.zero;
    }

    public BiomeType GetCellBiome(BiomeCellData cell)
    {
        return Chunk.CalcCellBiome(cell);
    }

    /// <summary>
    /// Chains the coordinate lookup, the cell lookup and the biome rule. For a mover, its stored
    /// coordinate, not its transform, decides the biome.
    /// </summary>
    public BiomeType GetBiomeTypeAtMob(Transform mob)
    {
        Vector2Int boardCoord = this.GetBoardCoordOfObj(mob);
        BiomeCellData cellData = this.GetCellDataAtBoardCoord(boardCoord);

        return this.GetCellBiome(cellData);
    }

    public void DrawWorldMap()
    {
        // Clears first so that only cells of chunks currently in the board stay drawn.
        this.WorldTileMap.ClearAllTiles();
        foreach (Chunk chunk in this.WorldMap.ChunkList)
        {
            foreach (BiomeCellData c in chunk.CellMap)
            {
                this._drawTile(c);
            }
        }
    }

    public void DrawLocalArea(Vector2Int originChunkCoord)
    {
        // Clearing before drawing removes the tiles of chunks that fall outside the new range.
        this.WorldTileMap.ClearAllTiles();

        int minX = originChunkCoord.x - this.DrawRange;
        // Upper bounds are exclusive, hence the + 1. Origin (2, 0) with DrawRange 1 draws chunks
        // with x from 1 to 3 and y from -1 to 1. Chunks not in the board are skipped.
        int maxX = originChunkCoord.x + this.DrawRange + 1;
        int minY = originChunkCoord.y - this.DrawRange;
        int maxY = originChunkCoord.y + this.DrawRange + 1;

        for (int chunkX = minX; chunkX < maxX; chunkX++)
        {
            for (int chunkY = minY; chunkY < maxY; chunkY++)
            {
                Vector2Int chunkCoord = new Vector2Int(chunkX, chunkY);
                Chunk chunk = this.WorldMap.GetChunkAtChunkCoord(chunkCoord);

                if (chunk != null)
                {
                    foreach (BiomeCellData cell in chunk.CellMap)
                    {
                        this._drawTile(cell);
                    }
                }
            }
        }
    }

    private void _drawTile(BiomeCellData cell)
    {
        Vector3Int tileCoord = new Vector3Int(cell.BoardCoord.x, cell.BoardCoord.y, 0);
        Tile newTile = this.GenerateNewTile(cell);

        this.WorldTileMap.SetTile(tileCoord, newTile);
    }

    /// <summary>
    /// Builds a fresh Tile for the cell's biome, then multiplies its color by the cell height per
    /// channel. The alpha of new Color(h, h, h) is 1, so transparency is kept, and a height of 0.5
    /// halves each RGB channel.
    /// </summary>
    private Tile GenerateNewTile(BiomeCellData cell)
    {
        Tile newTile;

        if (this.GetCellBiome(cell) == BiomeType.Sea)
        {
            newTile = this.GenerateSeaTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Plains)
        {
            newTile = this.GeneratePlainsTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Peaks)
        {
            newTile = this.GeneratePeaksTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Mountains)
        {
            newTile = this.GenerateMountainTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Forest)
        {
            newTile = this.GenerateForestTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Swamp)
        {
            newTile = this.GenerateSwampTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Tundra)
        {
            newTile = this.GenerateTundraTile(cell);
        }
        else if (this.GetCellBiome(cell) == BiomeType.Desert)
        {
            newTile = this.GenerateDesertTile(cell);
        }
        else
        {
            // Any biome without its own branch is drawn as sea.
            newTile = this.GenerateSeaTile(cell);
        }

        newTile.color = newTile.color * new Color(cell.Height, cell.Height, cell.Height);
        return newTile;
    }

    private Tile GenerateSeaTile(BiomeCellData cell)
    {
        // A new Tile per cell is needed because each tile's color is then scaled by its own
        // height; sharing the template would give every cell of a biome one color. Sprite,
        // transform and flags are copied from SeaTileBp.
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.SeaTileBp.sprite;
        newTile.transform = this.SeaTileBp.transform;
        newTile.flags = this.SeaTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.SeaTileColor;

        return newTile;
    }

    private Tile GeneratePlainsTile(BiomeCellData cell)
    {
        // Same construction as GenerateSeaTile, using the plains template and PlainsTileColor.
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.PlainsTileBp.sprite;
        newTile.transform = this.PlainsTileBp.transform;
        newTile.flags = this.PlainsTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.PlainsTileColor;
        return newTile;
    }

    private Tile GenerateMountainTile(BiomeCellData cell)
    {
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.MountainTileBp.sprite;
        newTile.transform = this.MountainTileBp.transform;
        newTile.flags = this.MountainTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.MountainTileColor;
        return newTile;
    }

    private Tile GeneratePeaksTile(BiomeCellData cell)
    {
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.PeakTileBp.sprite;
        newTile.transform = this.PeakTileBp.transform;
        newTile.flags = this.PeakTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.PeaksTileColor;
        return newTile;
    }

    private Tile GenerateForestTile(BiomeCellData cell)
    {
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.ForestTileBp.sprite;
        newTile.transform = this.ForestTileBp.transform;
        newTile.flags = this.ForestTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.ForestTileColor;

        return newTile;
    }

    private Tile GenerateSwampTile(BiomeCellData cell)
    {
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.SwampTileBp.sprite;
        newTile.transform = this.SwampTileBp.transform;
        newTile.flags = this.SwampTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.SwampTileColor;
        return newTile;
    }

    private Tile GenerateTundraTile(BiomeCellData cell)
    {
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.TundraTileBp.sprite;
        newTile.transform = this.TundraTileBp.transform;
        newTile.flags = this.TundraTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.TrundraTileColor;
        return newTile;
    }

    private Tile GenerateDesertTile(BiomeCellData cell)
    {
        // Desert tiles use the same template copy. The height shading is applied afterwards in
        // GenerateNewTile.
        Tile newTile = (ScriptableObject.CreateInstance("Tile") as Tile);
        newTile.sprite = this.DesertTileBp.sprite;
        newTile.transform = this.DesertTileBp.transform;
        newTile.flags = this.DesertTileBp.flags;

        GameConfiguration config = GameConfiguration.Instance;
        newTile.color = config.DesertTileColor;
        return newTile;
    }
}
