/*
 * Covers a square of cells centred on cell (0,0) with a fog layer. DrawViewDistanceFromZero sizes
 * the square from WorldData.DrawRange plus one, times Chunk.ChunkSize, and clears FovTilemap. For
 * each coordinate it gets an alpha from _calcVisibility and has _drawTile place a new black tile
 * built from HexBp with that alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Fov : MonoBehaviour {
    [Header("Set Instances")]
    public WorldFactory WorldData;
    public Tilemap FovTilemap;
    public Grid WorldGrid;
    
    [Header("Attributes")]
    public float ViewDistance;
    
    [Header("Blueprints")]
    public Tile HexBp;
    
    
    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        
    }

    public void DrawViewDistanceFromZero() {
        Vector2Int origin = Vector2Int.zero;
        
        // For example, DrawRange 2 and ChunkSize 10 give a range of 30, and the square call
        // returns 61 by 61 cells, because it spans origin minus range through origin plus range on
        // each axis.
        int countedChunks = WorldData.DrawRange + 1;

        int range = countedChunks * Chunk.ChunkSize;
        
        List<Vector2Int> squareCoords = GameBoard.CalcSurroundingSquareCoords(origin, range);

        FovTilemap.ClearAllTiles();
        foreach (Vector2Int coord in squareCoords) {
            float visibility = _calcVisibility(origin, coord);
            _drawTile(coord, visibility);
        }
    }

    /// <summary>
    /// Returns the cover alpha rather than a visibility, where 0 leaves the cell clear and 1 blacks
    /// it out. With ViewDistance 5, cell (3,4) is at distance exactly 5, which is not greater, so
    /// it gets 0; cell (4,4) is about 5.66 away, so it gets 1.
    /// </summary>
    private float _calcVisibility(Vector2Int origin, Vector2Int current) {
        float distance = Vector2Int.Distance(origin,current);
        if (distance == 0) {
            return 0;
        }

        if(distance > ViewDistance) {
            return 1;
        }

        return 0;
    }
    
    private void _drawTile(Vector2Int coord, float visibility) {
        Tile opaqueTile =GenerateCoverTile(visibility);
       
        Vector3Int position3 = new Vector3Int(coord.x, coord.y, 0);
        
        FovTilemap.SetTile(position3, opaqueTile);
    }
    
    private Tile GenerateCoverTile(float visibility) {
        // A separate Tile is created for every cell so that each one can carry its own colour
        // alpha.
        Tile coverTile = ScriptableObject.CreateInstance("Tile") as Tile;
        
        coverTile.sprite = HexBp.sprite;
        coverTile.transform = HexBp.transform;
        coverTile.flags = HexBp.flags;
        coverTile.color = new Color(0, 0, 0, visibility);

        return coverTile;
    }
}
