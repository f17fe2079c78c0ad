using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Holds every generated chunk and answers cell and chunk lookups by coordinate.
/// </summary>
public class GameBoard {
    public List<Chunk> ChunkList = new List<Chunk>();
    

    /// <summary>
    /// This MIGHT be jank. Calculates the surrounding hex coordinates using the even-r offset system. 
    /// https://www.redblobgames.com/grids/hexagons/
    /// </summary>
    /// <param name="origin">The zero point of the calculation.</param>
    /// <returns></returns>
    public static List<Vector2Int> CalcSurroundingHexCoords(Vector2Int origin) {
        List<Vector2Int> Results = new List<Vector2Int>();
        
        for (int col = -1; col <= 1; col++) {
            for (int row = -1; row <= 1; row++) {
                // These four corner offsets are the diagonals that do not touch the centre hex in
                // an offset-row layout; which pair is dropped depends on row parity.
                bool isBottomRightFar = col == 1 && row == -1;
                bool isTopRightFar = col == 1 && row == 1;
                bool isTopLeftFar = col == -1 && row == -1;
                bool isBottomLeftFar = col == -1 && row == 1;
                
                // Odd rows drop the two corners on the left, even rows the two on the right,
                // leaving six neighbours. C# % keeps the sign, so a negative odd y gives -1, which
                // is still non-zero and counts as odd.
                bool isFarCorner = ((origin.y % 2) != 0) ? isTopLeftFar || isBottomLeftFar: isBottomRightFar || isTopRightFar;

                if (!isFarCorner) {
                    if (col == 0 && row == 0) {
                        continue;
                    }
                    else {
                        Results.Add(new Vector2Int(origin.x + col, origin.y + row));
                    }
                }
            }
        }
        return Results;
    }

    /// <summary>
    /// Returns every cell in the (2*range+1) square around origin, inclusive; range 1 gives 9
    /// cells, range 0 gives only origin.
    /// </summary>
    public static List<Vector2Int> CalcSurroundingSquareCoords(Vector2Int origin, int range) {
        List<Vector2Int> results = new List<Vector2Int>();
        
        int minX = origin.x - range;
        // Plus one because the loops below use an exclusive upper bound.
        int maxX = origin.x + range + 1;
        
        int minY = origin.y - range;
        int maxY = origin.y + range + 1;
        
        for(int x = minX; x < maxX; x++) {
            for (int y = minY; y < maxY; y++) {
                Vector2Int coord = new Vector2Int(x, y);
                results.Add(coord);
            }
        }
        
        return results;
    }

    /// <summary>
    /// Returns the existing initialized chunk or creates one. A found but uninitialized chunk is
    /// not replaced: a new one is appended, and lookups by coordinate still find the older entry
    /// first.
    /// </summary>
    public Chunk GenerateChunk(Vector2Int chunkCoord) {
        Chunk requestedChunk = GetChunkAtChunkCoord(chunkCoord);

        // if the chunk already exists in the board, return it.
        if (requestedChunk != null && requestedChunk.IsInitialized) {
            return requestedChunk;
        }
        
        // else we have to generate it first and then return it, adding it to the global list.
        requestedChunk = new Chunk();
        requestedChunk.Initialize(chunkCoord);
        
        ChunkList.Add(requestedChunk);
        
        return requestedChunk;
    }

    public bool IsChunkExists(Vector2Int chunkCoord) {
        Chunk chunk = GetChunkAtChunkCoord(chunkCoord);
        return (chunk != null) && chunk.IsInitialized;
    }

    public Chunk GetChunkAtChunkCoord(Vector2Int chunkCoord) {
        // Linear search; the first match in list order wins.
        return ChunkList.FirstOrDefault((s) => s.ChunkCoord == chunkCoord);
    }

    public static Vector2Int CalcChunkCoordFromCellBoardCoord(Vector2Int cellBoardCoord) {
        // Float division then floor, so negative cells map to the chunk below: with ChunkSize 10,
        // cell -1 gives chunk -1 and cell 9 gives chunk 0. Integer division would send -1 to chunk
        // 0.
        float fx = (float)cellBoardCoord.x/Chunk.ChunkSize;
        float fy = (float)cellBoardCoord.y/Chunk.ChunkSize;

        int flx = Mathf.FloorToInt(fx);
        int fly = Mathf.FloorToInt(fy);

        return new Vector2Int(flx, fly);
    }

    public BiomeCellData GetCellDataAtBoardCoord(Vector2Int cellBoardCoord, bool generateChunkIfNull = false) {
        
        // 1. Calculate which chunk the given cell board coordinate belongs to:
        Vector2Int reqChunkCoord = CalcChunkCoordFromCellBoardCoord(cellBoardCoord);
            
        
        // 2. Get a reference to the chunk containing the board coord
        Chunk reqChunk = GetChunkAtChunkCoord(reqChunkCoord);
        
        // 2a. If chunk is null or not initialized
        if (reqChunk == null || !reqChunk.IsInitialized) {
            // and generate chunk is on, return a new chunk
            if (generateChunkIfNull) {
                reqChunk = GenerateChunk(reqChunkCoord);
            }
            // otherwise shut down
            else {
                return null;
            }
        }

        // 3. Find and return the requested cell data
        return reqChunk.GetCellDataAtBoardCoords(cellBoardCoord);
    }

    /// <summary>
    /// Never generates a chunk, because generateChunkIfNull is left false.
    /// </summary>
    public bool IsCellGenerated(Vector2Int cellBoardCoord) {
        return GetCellDataAtBoardCoord(cellBoardCoord) != null;
    }

    /// <summary>
    /// Makes sure the 3x3 block of chunks centred on the player's chunk exists. Returns true if at
    /// least one chunk was created.
    /// </summary>
    public bool PlayerMoveChunkGeneration(Vector2Int playerChunkCoord) {
        bool generatedNewChunk = false;
        
        // at this point, if the chunk does not exist, generate it as it is empty
        // Display the 3x3 chunk square around the new player chunk coord
        int chunkPadding = 1;
        int minX = playerChunkCoord.x - chunkPadding;
        int maxX = playerChunkCoord.x + chunkPadding + 1;

        int minY = playerChunkCoord.y - chunkPadding;
        int maxY = playerChunkCoord.y + chunkPadding + 1;

        for (int x = minX; x < maxX; x++) {
            
            for (int y = minY; y < maxY; y++) {
                Vector2Int surroundingChunk = new Vector2Int(x, y);
                if (!IsChunkExists(surroundingChunk)) {
                    GenerateChunk(surroundingChunk);
                    
                    generatedNewChunk = true;
                }
            }
        }

        return generatedNewChunk;
    }
}
