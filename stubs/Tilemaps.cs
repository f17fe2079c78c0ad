// Stands in for the Unity engine (not Unity itself): tiles and the tilemap that stores them by cell.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2 }

    public class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Matrix4x4 transform;
        public TileFlags flags;
    }

    public class Tilemap : Behaviour
    {
        private readonly Dictionary<(int, int, int), TileBase> _tiles = new Dictionary<(int, int, int), TileBase>();

        /// <summary>Every cell that holds a tile.</summary>
        public IEnumerable<KeyValuePair<(int, int, int), TileBase>> Tiles => _tiles;

        public void ClearAllTiles() => _tiles.Clear();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) _tiles.Remove((position.x, position.y, position.z));
            else _tiles[(position.x, position.y, position.z)] = tile;
        }

        public TileBase GetTile(Vector3Int position) => _tiles.TryGetValue((position.x, position.y, position.z), out TileBase tile) ? tile : null;
    }
}
