using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

/// <summary>
/// The start: runs the game's scene on the engine stand-in's frame loop in real time. Each typed
/// line is read as tokens, one a frame: a key name presses that key, "text" types into the focused
/// field, "click Name" clicks a button or field, "slide Name 0.4" sets a slider. After each frame
/// the texts that changed are printed; half a second after each line the camera's view is drawn
/// and the next line is read.
/// </summary>
public static class Program
{
    private const float FrameSeconds = 1f / 60f;
    /// <summary>Frames the game runs after a line's last command before the view is drawn and the next line read.</summary>
    private const int SettleFrames = 30;
    private static readonly Dictionary<Text, string> _shown = new Dictionary<Text, string>();

    public static void Main(string[] args)
    {
        int wavArg = Array.IndexOf(args, "--wav");
        using WavWriter wav = wavArg >= 0 && wavArg + 1 < args.Length ? new WavWriter(args[wavArg + 1]) : null;
        if (wav != null) EngineLoop.AudioOut = wav.Write;

        SceneManager.AddScene(GameScene.Name, GameScene.Build);
        SceneManager.LoadScene(GameScene.Name);
        EngineLoop.Frame(0);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0;
        var tokens = new Queue<string>();
        bool lineOpen = false;
        int settled = 0;
        while (!EngineLoop.QuitRequested)
        {
            if (tokens.Count > 0)
            {
                Apply(tokens);
            }
            else if (lineOpen && ++settled >= SettleFrames)
            {
                Console.WriteLine(DrawView());
                lineOpen = false;
            }
            else if (!lineOpen && lines.TryTake(out string line))
            {
                Tokenize(line).ForEach(tokens.Enqueue);
                lineOpen = true;
                settled = 0;
            }
            else if (!lineOpen && lines.IsCompleted)
            {
                break;
            }

            Thread.Sleep(Math.Max(0, (int)((last + FrameSeconds - clock.Elapsed.TotalSeconds) * 1000)));
            double now = clock.Elapsed.TotalSeconds;
            EngineLoop.Frame((float)(now - last));
            last = now;
            PrintChangedTexts(Console.Out);
        }
    }

    /// <summary>Splits a line into words, keeping a quoted text as one token with its quotes.</summary>
    public static List<string> Tokenize(string line)
    {
        return Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value).ToList();
    }

    /// <summary>Takes one command from the queue and applies it for the coming frame.</summary>
    public static void Apply(Queue<string> tokens)
    {
        string token = tokens.Dequeue();
        if (token.StartsWith("\""))
        {
            InputField field = Live<InputField>().FirstOrDefault(f => f.isFocused);
            if (field == null) Console.Error.WriteLine("No field has the focus for " + token);
            else field.text += token.Trim('"');
        }
        else if (token == "click" && tokens.Count > 0)
        {
            string name = tokens.Dequeue();
            Button button = Live<Button>().FirstOrDefault(b => b.name == name);
            InputField field = Live<InputField>().FirstOrDefault(f => f.name == name);
            if (button != null) button.onClick.Invoke();
            else if (field != null) field.OnPointerClick(new PointerEventData(EventSystem.current));
            else Console.Error.WriteLine("Nothing to click named " + name);
        }
        else if (token == "slide" && tokens.Count > 1)
        {
            string name = tokens.Dequeue();
            Slider slider = Live<Slider>().FirstOrDefault(s => s.name == name);
            if (slider == null) Console.Error.WriteLine("No slider named " + name);
            else slider.value = float.Parse(tokens.Dequeue(), CultureInfo.InvariantCulture);
        }
        else if (Enum.TryParse(token, true, out KeyCode key) && !int.TryParse(token, out _))
        {
            Input.PressKey(key);
        }
        else
        {
            Console.Error.WriteLine("Unknown key or command: " + token);
        }
    }

    /// <summary>The components of that type on active objects.</summary>
    public static IEnumerable<T> Live<T>()
    {
        return EngineLoop.LiveObjects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null);
    }

    /// <summary>Prints each active text that changed since it was last printed, without rich-text tags.</summary>
    public static void PrintChangedTexts(TextWriter output)
    {
        foreach (Text text in Live<Text>().Where(t => t.enabled))
        {
            if (_shown.TryGetValue(text, out string shown) && shown == text.text) continue;
            _shown[text] = text.text;
            string plain = Regex.Replace(text.text, "<[^>]*>", "").TrimEnd();
            if (plain != "") output.WriteLine($"[{text.name}] {plain}");
        }
    }

    /// <summary>
    /// Draws what the camera sees: each tile as a character for its colour, each sprite as the
    /// first letter of its name (of its object's name for a sprite made at run time), and the
    /// cover of the fog of view as blank.
    /// </summary>
    public static string DrawView()
    {
        Camera camera = Camera.main;
        if (camera == null) return "";
        const float charWidth = 0.433f, lineHeight = 0.5f;
        int lineCount = (int)(2 * camera.orthographicSize / lineHeight), columnCount = (int)(lineCount * lineHeight / charWidth * Screen.width / Screen.height);
        var view = new char[lineCount, columnCount];
        for (int l = 0; l < lineCount; l++)
        {
            for (int c = 0; c < columnCount; c++) view[l, c] = ' ';
        }
        Vector3 center = camera.transform.position;
        bool Place(Vector3 world, out int line, out int column)
        {
            column = Mathf.RoundToInt(world.x / charWidth) - Mathf.RoundToInt(center.x / charWidth) + columnCount / 2;
            line = lineCount / 2 - Mathf.RoundToInt(world.y / lineHeight) + Mathf.RoundToInt(center.y / lineHeight);
            return line >= 0 && line < lineCount && column >= 0 && column < columnCount;
        }

        List<Tilemap> tilemaps = Live<Tilemap>().OrderBy(t => t.GetComponent<Fov>() != null).ToList();
        foreach (Tilemap tilemap in tilemaps.Where(t => t.GetComponent<Fov>() == null))
        {
            GridLayout grid = tilemap.GetComponentInParent<GridLayout>();
            foreach (var cell in tilemap.Tiles)
            {
                if (!(cell.Value is Tile tile) || tile.color.a < 0.5f) continue;
                if (Place(_cellWorld(grid, tilemap, cell.Key), out int l, out int c)) view[l, c] = _colorChar(tile.color);
            }
        }
        foreach (SpriteRenderer sprite in Live<SpriteRenderer>())
        {
            if (sprite.sprite == null) continue;
            string label = sprite.sprite.name == "" ? sprite.name : sprite.sprite.name;
            if (Place(sprite.transform.position, out int l, out int c)) view[l, c] = label[0];
        }
        foreach (Tilemap cover in tilemaps.Where(t => t.GetComponent<Fov>() != null))
        {
            GridLayout grid = cover.GetComponentInParent<GridLayout>();
            foreach (var cell in cover.Tiles)
            {
                if (cell.Value is Tile tile && tile.color.a >= 0.5f && Place(_cellWorld(grid, cover, cell.Key), out int l, out int c)) view[l, c] = ' ';
            }
        }

        var drawing = new StringBuilder();
        for (int l = 0; l < lineCount; l++)
        {
            for (int c = 0; c < columnCount; c++) drawing.Append(view[l, c]);
            drawing.Append('\n');
        }
        return drawing.ToString().TrimEnd('\n', ' ').Length == 0 ? "" : drawing.ToString();
    }

    private static Vector3 _cellWorld(GridLayout grid, Tilemap tilemap, (int x, int y, int z) cell)
    {
        return grid.GetCellCenterWorld(new Vector3Int(cell.x, cell.y, cell.z)) + tilemap.transform.position - grid.transform.position;
    }

    /// <summary>The character of the nearest of the biome colours, brightness left aside.</summary>
    private static char _colorChar(Color color)
    {
        var palette = new (Color color, char mark)[]
        {
            (Color.blue, '~'), (Color.green, '.'), (new Color(0.4f, 0.25f, 0f), '^'), (Color.white, 'A'),
            (new Color(0f, 0.3f, 0.12f), '&'), (new Color(0f, 0.6f, 0.4f), '%'), (new Color(0.8f, 0.85f, 1f), '*'),
            (new Color(1f, 0.85f, 0.5f), ':'), (Color.red, '#'), (Color.black, '#')
        };
        Color Normal(Color c)
        {
            float max = Math.Max(c.r, Math.Max(c.g, c.b));
            return max == 0 ? c : new Color(c.r / max, c.g / max, c.b / max);
        }
        Color target = Normal(color);
        return palette.OrderBy(p =>
        {
            Color n = Normal(p.color);
            return (n.r - target.r) * (n.r - target.r) + (n.g - target.g) * (n.g - target.g) + (n.b - target.b) * (n.b - target.b);
        }).First().mark;
    }

    /// <summary>Writes the interleaved stereo samples it is handed to a 16-bit WAV file.</summary>
    private sealed class WavWriter : IDisposable
    {
        private readonly BinaryWriter _out;
        private int _samples;

        public WavWriter(string path)
        {
            _out = new BinaryWriter(File.Create(path));
            _out.Write(new byte[44]);
        }

        public void Write(float[] data, int channels)
        {
            foreach (float sample in data) _out.Write((short)(Math.Clamp(sample, -1f, 1f) * short.MaxValue));
            _samples += data.Length;
        }

        public void Dispose()
        {
            _out.Seek(0, SeekOrigin.Begin);
            _out.Write(Encoding.ASCII.GetBytes("RIFF"));
            _out.Write(36 + _samples * 2);
            _out.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            _out.Write(16);
            _out.Write((short)1);
            _out.Write((short)2);
            _out.Write(EngineLoop.SampleRate);
            _out.Write(EngineLoop.SampleRate * 4);
            _out.Write((short)4);
            _out.Write((short)16);
            _out.Write(Encoding.ASCII.GetBytes("data"));
            _out.Write(_samples * 2);
            _out.Dispose();
        }
    }
}
