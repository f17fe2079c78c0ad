// Stands in for the Unity engine (not Unity itself): camera, renderers, textures, sprites and the hex grid. It draws nothing.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The first enabled camera of an active object.</summary>
        public static Camera main => EngineLoop.LiveObjects.Where(o => o.activeInHierarchy)
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        private float _unitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(
            transform.position.x + (p.x - Screen.width / 2f) * _unitsPerPixel,
            transform.position.y + (p.y - Screen.height / 2f) * _unitsPerPixel, p.z);

        public Vector3 WorldToScreenPoint(Vector3 p) => new Vector3(
            Screen.width / 2f + (p.x - transform.position.x) / _unitsPerPixel,
            Screen.height / 2f + (p.y - transform.position.y) / _unitsPerPixel, p.z - transform.position.z);
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        private Material _material;
        public Material sharedMaterial;

        /// <summary>The renderer's own copy of the shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (_material == null) _material = sharedMaterial == null ? new Material() : Object.Instantiate(sharedMaterial);
                return _material;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        private int _index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        /// <summary>Coordinates outside the texture wrap round, as a repeating texture does.</summary>
        public Color GetPixel(int x, int y) => _pixels[_index(x, y)];
        public void SetPixel(int x, int y, Color color) => _pixels[_index(x, y)] = color;
        public void Apply() { }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy._pixels = (Color[])_pixels.Clone();
            return copy;
        }
    }

    public class Sprite : Object
    {
        public const float PixelsPerUnit = 100f;
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Bounds bounds => new Bounds { size = new Vector3(rect.width / PixelsPerUnit, rect.height / PixelsPerUnit, 0) };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = "" };
    }

    public class GridLayout : Behaviour
    {
        public enum CellSwizzle { XYZ, YXZ }

        public Vector3 cellSize = new Vector3(1, 1, 0);
        public Vector3 cellGap;
        /// <summary>YXZ lays the cell's x along the world's y and its y along the world's x.</summary>
        public CellSwizzle cellSwizzle;

        /// <summary>
        /// A pointy-top hex layout: rows sit three quarters of a cell apart, and odd rows half a
        /// cell to the right.
        /// </summary>
        public Vector3 GetCellCenterWorld(Vector3Int cell)
        {
            float width = cellSize.x + cellGap.x, height = cellSize.y + cellGap.y;
            float x = (cell.x + ((cell.y & 1) == 1 ? 0.5f : 0f)) * width, y = cell.y * height * 0.75f;
            Vector3 local = cellSwizzle == CellSwizzle.YXZ ? new Vector3(y, x, cell.z * cellSize.z) : new Vector3(x, y, cell.z * cellSize.z);
            return transform.position + local;
        }
    }

    public class Grid : GridLayout
    {
    }
}
