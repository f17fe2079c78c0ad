/*
 * Generates and queries one square block of world cells. Initialize fills CellMap with ChunkSize ×
 * ChunkSize cells. Each cell is sampled from three seeded Perlin fields and given a biome by
 * CalcCellBiome. Positions exist in two frames: world-wide board coordinates, and chunk-local ones
 * from 0 to ChunkSize - 1. Adding or subtracting the origin ChunkCoord × ChunkSize converts
 * between them. The lookups scan CellMap, so Initialize must run first, and world-space queries go
 * through a Grid's cell centres.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chunk
{
    /// <summary>
    /// Static, so every chunk shares it; the default 16 gives 256 cells per chunk and moves every
    /// chunk origin if changed.
    /// </summary>
    public static int ChunkSize = 16;
    public Vector2Int ChunkCoord;
    public List<BiomeCellData> CellMap = new List<BiomeCellData>();
    public bool IsInitialized;

    /// <summary>
    /// Height bands are tested before climate. Example: Rainfall 0.4 with Temperature 0.7 lands in
    /// the second rainfall band and clears both temperature limits. Because the rain is at or below
    /// 0.45, it gives Plains; Rainfall 0.48 at the same temperature gives Swamp.
    /// </summary>
    public static BiomeType CalcCellBiome(BiomeCellData cell)
    {
        GameConfiguration gameConfig = GameConfiguration.Instance;

        if (cell.Height < gameConfig.SeaLevel)
        {
            // sea
            return BiomeType.Sea;
        }

        // A cell exactly at VegetationLevel, or between SeaLevel and it, matches no height band
        // and falls through to the rainfall and temperature table.
        if (cell.Height > gameConfig.VegetationLevel && cell.Height < gameConfig.SnowLevel)
        {
            // mountain
            return BiomeType.Mountains;
        }
        
        if (cell.Height >= gameConfig.SnowLevel)
        {
            // snow caps
            return BiomeType.Peaks;
        }

        if (cell.Rainfall <= 0.25f)
        {
            if (cell.Temperature <= 0.15f)
                return BiomeType.Tundra;
            else if (cell.Temperature <= 0.6f)
                return BiomeType.Plains;
            else
                return BiomeType.Desert;
        }
        else if (cell.Rainfall <= 0.5f)
        {
            if (cell.Temperature <= 0.15f)
                return BiomeType.Tundra;
            else if (cell.Temperature <= 0.5f)
                return BiomeType.Forest;
            else if (cell.Rainfall <= 0.45f)
                return BiomeType.Plains; // failsafe
            else 
                return BiomeType.Swamp;
        }
        else if (cell.Rainfall <= 0.75f)
        {
            return BiomeType.Forest;
        }
        else
        {
            return BiomeType.Swamp;
        }
    }

    public void Initialize(Vector2Int chunkCoord)
    {
        // Cells are added in x-major order, so local cell (x, y) sits at CellMap index x ×
        // ChunkSize + y, e.g. (2, 5) at 37.
        IsInitialized = true;

        ChunkCoord = chunkCoord;

        for (int x = 0; x < ChunkSize; x++)
        {
            for (int y = 0; y < ChunkSize; y++)
            {
                Vector2Int internalCoord = new Vector2Int(x, y);
                Vector2Int boardCoord = CalcCellBoardCoords(internalCoord);
                _addNewCellData(boardCoord);
            }
        }
    }

    // chunk and all cells use this method
    public Vector2Int CalcCellBoardCoords(Vector2Int internalCoord)
    {
        Vector2Int chunkOrigin = CalcChunkOrigin();
        return new Vector2Int(chunkOrigin.x + internalCoord.x, chunkOrigin.y + internalCoord.y);
    }

    // !! takes origin and chunk size into account !!
    public Vector2Int CalcChunkOrigin()
    {
        // ChunkCoord (2, -1) gives origin (32, -16), so local cell (3, 5) is board cell (35, -11).
        return new Vector2Int(ChunkCoord.x * ChunkSize, ChunkCoord.y * ChunkSize);
    }

    public bool IsBoardCellInChunk(Vector2Int cellBoardCoords)
    {
        // The board position is made local first: board (48, -16) in chunk (2, -1) becomes (16,
        // 0), which fails because local indices stop at ChunkSize - 1.
        Vector2Int cellChunkCoords = CalcCellChunkCoords(cellBoardCoords);
        bool isFittingHeight = cellChunkCoords.x >= 0 && cellChunkCoords.x < ChunkSize;
        bool isFittingWidth = cellChunkCoords.y >= 0 && cellChunkCoords.y < ChunkSize;
        return isFittingHeight && isFittingWidth;
    }

    public bool IsChunkCellInChunk(Vector2Int cellChunkCoords)
    {
        bool isFittingHeight = cellChunkCoords.x >= 0 && cellChunkCoords.x < ChunkSize;
        bool isFittingWidth = cellChunkCoords.y >= 0 && cellChunkCoords.y < ChunkSize;
        return isFittingHeight && isFittingWidth;
    }

    //take the ABSOLUTE board position and convert it to a relative chunk spot.
    public Vector2Int CalcCellChunkCoords(Vector2Int cellBoardCoords)
    {
        Vector2Int chunkOrigin = CalcChunkOrigin();
        return new Vector2Int(cellBoardCoords.x - chunkOrigin.x, cellBoardCoords.y - chunkOrigin.y);
    }

    public BiomeCellData GetCellDataAtBoardCoords(Vector2Int cellBoardCoord)
    {
        foreach (BiomeCellData cell in CellMap)
        {
            if (cellBoardCoord == cell.BoardCoord)
                return cell;
        }
        return null;
    }

    public BiomeCellData GetClosestCell(Vector3 worldPos, Grid tileGrid)
    {
        // Reading index 0 needs a non-empty CellMap, so Initialize must have run. The -1 sentinel
        // below accepts the first cell, and strict less-than keeps the earlier cell on ties.
        BiomeCellData closestCell = CellMap[0];

        float closestDistance = -1f;
        foreach (BiomeCellData cell in CellMap)
        {
            Vector3 tilePos = GetWorldPosOfTile(cell.BoardCoord, tileGrid);
            float distance = Vector3.Distance(worldPos, tilePos);
            if (closestDistance == -1f || distance < closestDistance)
            {
                closestDistance = distance;
                closestCell = cell;
            }
        }
        return closestCell;
    }

    public bool IsContainsClosestCell(Vector3 worldPos, Grid tileGrid)
    {
        Vector2Int chunkTileMinCoords = CalcCellBoardCoords(Vector2Int.zero);
        Vector2Int chunkTileMaxCoords = CalcCellBoardCoords(new Vector2Int(ChunkSize, ChunkSize));
        // Each bound lies halfway between a chunk's first cell and the last cell of the chunk
        // before it, on the edge between them rather than on a tile centre.
        Vector3 chunkMinWorldPos = Vector3.Lerp(GetWorldPosOfTile(CalcCellBoardCoords(new Vector2Int(-1, -1)), tileGrid), GetWorldPosOfTile(chunkTileMinCoords, tileGrid), 0.5f);
        Vector3 chunkMaxWorldPos = Vector3.Lerp(GetWorldPosOfTile(CalcCellBoardCoords(new Vector2Int(ChunkSize - 1, ChunkSize - 1)), tileGrid), GetWorldPosOfTile(chunkTileMaxCoords, tileGrid), 0.5f);
        bool isFittingXMinimum = worldPos.x >= chunkMinWorldPos.x;
        // Minimum bounds are inclusive and maximum bounds exclusive, so a point exactly on the
        // upper edge is left out; z is not compared.
        bool isFittingXMaximum = worldPos.x < chunkMaxWorldPos.x;
        bool isFittingYMinimum = worldPos.y >= chunkMinWorldPos.y;
        bool isFittingYMaximum = worldPos.y < chunkMaxWorldPos.y;
        return isFittingXMinimum && isFittingXMaximum && isFittingYMinimum && isFittingYMaximum;

    }

    public Vector3 GetWorldPosOfTile(Vector2Int tileCoords, Grid tileGrid)
    {
        Vector3Int tileLocation = new Vector3Int(tileCoords.x, tileCoords.y, 0);
        Vector3 tileCenterWorld = tileGrid.GetCellCenterWorld(tileLocation);
        return tileCenterWorld;
    }

    private void _addNewCellData(Vector2Int cellBoardCoord)
    {
        GameConfiguration gc = GameConfiguration.Instance;
        Seed seed = Seed.Instance;

        // All three fields are sampled at the global board coordinate, so cells on either side of
        // a chunk border read continuous noise.
        float height = _getNoiseSample(cellBoardCoord, gc.HeightNoiseScale, seed.HeightNoiseOrigin);
        float temp = _getNoiseSample(cellBoardCoord, gc.TemperatureNoiseScale, seed.TemperatureNoiseOrigin);
        float rain = _getNoiseSample(cellBoardCoord, gc.RainfallNoiseScale, seed.RainfallNoiseOrigin);

        // Rainfall is halved whenever it exceeds temperature: temperature 0.1 with rain 0.9 stores
        // 0.45, which CalcCellBiome turns into Tundra instead of Swamp.
        if (rain > temp)
        {
            rain *= .5f;
        }

        BiomeCellData cellData = _defineCell(cellBoardCoord, height, temp, rain);
        CellMap.Add(cellData);
    }

    private float _getNoiseSample(Vector2Int mapCoords, float noiseScale, Vector2 noiseOrigin)
    {
        Vector2 noiseCoords;
        // The seeded origin shifts the sample window, and the scale sets how far one board step
        // moves through the noise; Mathf.PerlinNoise returns values roughly between 0 and 1.
        noiseCoords.x = (noiseOrigin.x + mapCoords.x) * noiseScale;
        noiseCoords.y = (noiseOrigin.y + mapCoords.y) * noiseScale;
        float noiseSample = Mathf.PerlinNoise(noiseCoords.x, noiseCoords.y);
        return noiseSample;
    }

    private BiomeCellData _defineCell(Vector2Int boardCoord, float height, float temp, float rain)
    {
        BiomeCellData cellData = new BiomeCellData()
        {
            Height = height,
            Temperature = temp,
            Rainfall = rain,
            BoardCoord = boardCoord,
            IsNull = false
        };

        // Set last because CalcCellBiome reads the Height, Temperature and Rainfall filled in
        // above.
        cellData.Biome = Chunk.CalcCellBiome(cellData);
        return cellData;
    }
}
