/*
 * Runs a generative 16 by 16 step sequencer whose grid holds one cell per pitch row and step.
 * InitializeMatrix gives each row a note, an octave offset and one oscillator. Every BeatClock
 * tick calls _onBeat, which plays one step across all rows through PlayChord and PlayNote. After
 * the sixteenth step it wraps around and calls _modifyMatrix, which draws or erases a Bresenham
 * line between two random cells, switching between drawing and erasing when the count of lit cells
 * crosses the density limits. SetOctave sets the root octave and four mixer filter parameters, and
 * Update renders a text view of the grid when DrawMatrix is set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class MatrixSequencer : MonoBehaviour
{
    public int RootOctave = 4;
    public int MaxNotesInChord = 16;
    public float MinimumDensity = 0.1f;
    public float MaximumDensity = 0.75f;
    public bool RestOnSixteen = true;

    public MusicClock BeatClock;
    [Header("Must set 8")]
    public List<VariableFrequencyOscillator> PitchSource;
    /// <summary>
    /// The outer index is the pitch row and the inner index is the step. PlayChord passes its step
    /// as PlayNote's first argument and the row as its second, so PlayNote reads Matrix[row][step].
    /// </summary>
    private List<List<SequencerEement>> Matrix;

    public PatchCable KeyControl;
    public NaturalNotes CurrentKey;

    public AudioMixer Mixer;

    public bool RestOnEight;

    [Header("Debug Info")]
    public bool DrawMatrix;
    [TextArea(22, 22)]
    public string MatrixVisualizer;
    public int MatrixWidth;
    public int MatrixHeight;
    public float CurrentDensity;

    /// <summary>
    /// Step to play on the next beat. _onBeat increments it after playing, so the step just heard
    /// is this value minus one, which _visualizeMatrix highlights.
    /// </summary>
    public int _currentChordIndex = 0;

    /// <summary>
    /// Set by TestMode. While it is true, _modifyMatrix makes no changes and PlayNote stops reading
    /// the key from KeyControl.
    /// </summary>
    private bool _testMode = false;
    /// <summary>
    /// Whether _modifyMatrix currently turns cells on (true) or off (false). It keeps its value
    /// between calls and only flips at the density limits.
    /// </summary>
    private bool _drawingValue = true;
    /// <summary>
    /// Names of the exposed AudioMixer parameters that SetOctave writes.
    /// </summary>
    private const string SEQ_LOW_LP = "SeqLowLP";
    private const string SEQ_LOW_HP = "SeqLowHP";
    private const string SEQ_HI_LP = "SeqHighLP";
    private const string SEQ_HI_HP = "SeqHighHP";
    void Start()
    {
        BeatClock.TickEvent.AddListener(_onBeat);
    }

    void Update()
    {
        _visualizeMatrix();
    }

    public void InitializeMatrix()
    {
        Matrix = new List<List<SequencerEement>>();

        // Example: at 120 BPM each oscillator's ManualTriggerBPS becomes 0.5 seconds.
        float secondsBetweenBeats = 60f / BeatClock.BPM;

        NaturalNotes note = NaturalNotes.C;
        for (int i = 0; i < 16; i++)
        {
            note = (NaturalNotes)i;
            int octave = 0;

            // Row i takes PitchSource[i], and all 16 cells of that row share that one oscillator.
            VariableFrequencyOscillator oscillator = PitchSource[i];

            // Rows 0 to 6 use enum values 0 to 6 at octave offset 0, and rows 7 to 13 wrap to 0 to
            // 6 at offset 1. Rows 14 and 15 use 0 and 1 at offset 2, and row 9, for example, gets
            // enum value 2 at offset 1.
            if (i >= 14)
            {
                note = (NaturalNotes)(i - 14);
                octave = 2;
            } else if (i >= 7)
            {
                note = (NaturalNotes)(i - 7);
                octave = 1;
            }

            List<SequencerEement> row = new List<SequencerEement>();
            Matrix.Add(row);

            for (int r = 0; r < 16; r++)
            {
                SequencerEement sEl = new SequencerEement
                {
                    Note = note,
                    Octave = octave,
                    IsOn = false,
                    Source = oscillator
                };
                sEl.Source.ManualTriggerBPS = secondsBetweenBeats;
                Matrix[i].Add(sEl);
            }
        }

        // One mutation runs right away, so a freshly built grid may already hold lit cells unless
        // test mode is on.
        _modifyMatrix();
    }

    /// <summary>
    /// Calls _modifyMatrix the given number of times. Matrix must already be built, since
    /// _modifyMatrix counts the cells in it.
    /// </summary>
    public void PrepopulateMatrix(int iterations)
    {
        for (int i = 0; i < iterations; i++)
        {
            _modifyMatrix();
        }
    }

    public void PlayNote(int y, int x)
    {
        // don't play if chord is outside of matrix
        if (x > 15 || x < 0 || y > 15 || y < 0)
        {
            Debug.LogError("Matrix element out of range: " + x + ", " + y);
            return;
        }
        // The grid is built on first use when a note is requested before InitializeMatrix has run.
        if (Matrix == null)
        {
            InitializeMatrix();
        }

        SequencerEement element = Matrix[x][y];
        if (y >= 8)
        {
            y -= 8;
        }

        VariableFrequencyOscillator oscillator = element.Source;

        // don't play if element is turned off
        if (!element.IsOn)
        {
            return;
        }

        // calculate note
        int octave = element.Octave + RootOctave;
        // The cell's octave offset adds to RootOctave, so a row-9 cell (offset 1) with RootOctave
        // 4 plays at octave 5.
        float frequency = TuringMachine.NoteToFrequency(element.Note, octave);

        if (KeyControl != null)
        {
            if (!_testMode)
            {
                // The key is reread from the patch cable's step on every note and cast directly to
                // the enum. In test mode CurrentKey stays as TestMode set it.
                CurrentKey = (NaturalNotes)KeyControl.Step;
            }
        }

        // Cells that are off return earlier, so their oscillator keeps the frequency from its last
        // struck note.
        oscillator.Frequency = TuringMachine.AdjustNotesByKey(frequency, CurrentKey);

        oscillator.StrikeNote();
    }

    public void PlayChord(int x)
    {
        // don't play if chord is outside of matrix
        if (x > 15 || x < 0)
        {
            Debug.LogError("Matric chord out of range: " + x);
            return;
        }

        // Every row is tried at this step, and PlayNote returns early for unlit cells.
        for (int y = 0; y < 16; y++)
        {
            PlayNote(x, y);
        }
    }

    [ContextMenu("Clear Matrix")]
    public void ClearMatrix()
    {
        foreach (List<SequencerEement> row in Matrix)
        {
            foreach (SequencerEement element in row)
            {
                element.IsOn = false;
            }
        }
    }

    [ContextMenu("Test Mode")]
    public void TestMode()
    {
        // ClearMatrix iterates Matrix directly, so the grid must be built before this menu item is
        // used.
        ClearMatrix();
        _testMode = true;

        for (int x = 0; x < 16; x++)
        {
            for (int y = 0; y < 16; y++)
            {
                // Only the diagonal cells, where row equals step, are drawn, subject to the rest
                // guards in _drawPoint. This gives one note per step, walking through the rows in
                // order.
                if (x == y)
                {
                    _drawPoint(new Vector2Int(x, y), true);
                }
            }
        }

        // RootOctave is set directly rather than through SetOctave, so the mixer filters keep
        // their previous values.
        RootOctave = 1;
        CurrentKey = NaturalNotes.C;
    }

    public void SetOctave(int octave)
    {
        // Define some defaults
        float highpassHigh = 2000;
        float lowpassHigh = 600;
        float highpassLow = 2000;
        float lowpassLow = 600;

        RootOctave = octave;

        // Octaves 1 to 4 get their own filter settings, and any other value keeps the defaults
        // above.
        if (octave == 1)
        {
            highpassHigh = 20f;
            lowpassHigh = 100f;
            highpassLow = 20f;
            lowpassLow = 100f;
        }
        else if (octave == 2)
        {
            highpassHigh = 20f;
            lowpassHigh = 175;
            highpassLow = 20f;
            lowpassLow = 100;
        }
        else if (octave == 3)
        {
            highpassHigh = 500f;
            lowpassHigh = 300;
            highpassLow = 300;
            lowpassLow = 250;
        }
        else if (octave == 4)
        {
            highpassHigh = 2000f;
            lowpassHigh = 800;
            highpassLow = 2000;
            lowpassLow = 750;
        }

        Mixer.SetFloat(SEQ_HI_HP, highpassHigh);
        Mixer.SetFloat(SEQ_HI_LP, lowpassHigh);
        Mixer.SetFloat(SEQ_LOW_HP, highpassLow);
        Mixer.SetFloat(SEQ_LOW_LP, lowpassLow);
    }

    private void _onBeat()
    {
        PlayChord(_currentChordIndex);
        _currentChordIndex++;
        // After the sixteenth step the playhead returns to 0 and the grid mutates once, so each
        // full pass plays an unchanged pattern.
        if (_currentChordIndex == 16)
        {
            _currentChordIndex = 0;
            _modifyMatrix();
        }
    }

    private void _modifyMatrix()
    {
        if (_testMode)
        {
            return;
        }

        // calculate values
        int maxNotesInMatrix = MaxNotesInChord * 16;
        // With the defaults, 16 notes per chord times 16 steps allows 256 cells. That gives an
        // upper limit of 192 and a lower limit of RoundToInt(25.6) = 26.
        int maxDensity = Mathf.RoundToInt(maxNotesInMatrix * MaximumDensity);
        int minDensity = Mathf.RoundToInt(maxNotesInMatrix * MinimumDensity);
        int currentDensity = _numberOfNotes();
        // CurrentDensity is measured against the upper limit, so it reads 1 at the point where
        // erasing takes over.
        CurrentDensity = (float)currentDensity / maxDensity;

        // chose two random notes
        Vector2Int pointA = _chosePoint();
        Vector2Int pointB = _chosePoint();

        // validate pair
        if (System.Math.Abs(pointA.y - pointB.y) <= 2 && System.Math.Abs(pointA.x - pointB.x) > 3)
        {
            pointA = _chosePoint();
            pointB = _chosePoint();
        }

        // if we're at our limit, stop drawing and start erasing
        if (currentDensity >= maxDensity)
        {
            _drawingValue = false;
        }

        // if we're at our limit, stop erasing and start drawing
        if (currentDensity <= minDensity)
        {
            _drawingValue = true;
        }

        // draw a line
        _drawLine(pointA, pointB, _drawingValue);
    }

    private int _numberOfNotes()
    {
        int noteCount = 0;
        for (int x = 0; x < 16; x++)
        {
            for (int y = 0; y < 16; y++)
            {
                if (Matrix[x][y].IsOn)
                {
                    noteCount++;
                }
            }
        }
        return noteCount;
    }

    private void _drawLine(Vector2Int pointA, Vector2Int pointB, bool value)
    {
        // Bresenham's algorithm
        List<Vector2Int> line = _bresenhamLine(pointA, pointB);

        for (int i = 0; i < line.Count; i++)
        {
            // if there are a max number of notes per chord, then don't add any more
            if (_getNumberOfNotesInChord(line[i].y) >= MaxNotesInChord && value)
            {
                continue;
            }

            // Try to avoid dissonant patches
            if (line[i].x - 1 >= 0 && line[i].x + 1 <= 15)
            {
                int rightX = line[i].x + 1;
                int leftX = line[i].x - 1;
                int y = line[i].y;
                SequencerEement right = Matrix[rightX][y];
                SequencerEement left = Matrix[leftX][y];
                if ((right.IsOn || left.IsOn) && value)
                {
                    continue;
                }
            }
            _drawPoint(line[i], value);
        }
    }

    private int _getNumberOfNotesInChord(int chordPosition)
    {
        int count = 0;

        for (int i = 0; i < Matrix.Count; i++)
        {
            if (Matrix[i][chordPosition].IsOn)
            {
                count++;
            }
        }

        return count;
    }

    private List<Vector2Int> _bresenhamLine(Vector2Int pointA, Vector2Int pointB)
    {
        List<Vector2Int> line = new List<Vector2Int>();

        // When the row change exceeds the step change, plotLineLow walks one cell per row;
        // otherwise plotLineHigh walks one cell per step. Endpoints are swapped so each routine
        // counts upward, both endpoints are included, and two equal points give a single cell.
        if (System.Math.Abs(pointB.y - pointA.y) < System.Math.Abs(pointB.x - pointA.x))
        {
            if (pointA.x > pointB.x)
            {
                line = plotLineLow(pointB, pointA);
            }
            else
            {
                line = plotLineLow(pointA, pointB);
            }
        }
        else
        {
            if (pointA.y > pointB.y)
            {
                line = plotLineHigh(pointB, pointA);
            }
            else
            {
                line = plotLineHigh(pointA, pointB);
            }
        }
        return line;
    }

    private List<Vector2Int> plotLineLow(Vector2Int pointA, Vector2Int pointB)
    {
        int dx = pointB.x - pointA.x;
        int dy = pointB.y - pointA.y;
        int yi = 1;

        if (dy < 0)
        {
            yi = -1;
            dy = -dy;
        }
        // Decision term of Bresenham's method. From (0,0) to (4,2), D starts at 0 and the loop
        // yields (0,0), (1,0), (2,1), (3,1), (4,2), moving y whenever D is positive.
        int D = 2 * dy - dx;
        int y = pointA.y;

        List<Vector2Int> line = new List<Vector2Int>();

        for (int x = pointA.x; x <= pointB.x; x++)
        {
            line.Add(new Vector2Int(x, y));
            if (D > 0)
            {
                y += yi;
                D -= 2 * dx;
            }
            D += 2 * dy;
        }
        return line;
    }

    private List<Vector2Int> plotLineHigh(Vector2Int pointA, Vector2Int pointB)
    {
        int dx = pointB.x - pointA.x;
        int dy = pointB.y - pointA.y;
        int xi = 1;

        if (dx < 0)
        {
            xi = -1;
            dx = -dx;
        }
        // Mirror of plotLineLow with the axes swapped: y advances every iteration, and x moves by
        // xi when D is positive.
        int D = 2 * dx - dy;
        int x = pointA.x;

        List<Vector2Int> line = new List<Vector2Int>();

        for (int y = pointA.y; y <= pointB.y; y++)
        {
            line.Add(new Vector2Int(x, y));
            if (D > 0)
            {
                x += xi;
                D -= 2 * dy;
            }
            D += 2 * dx;
        }
        return line;
    }

    private void _drawPoint(Vector2Int point, bool value)
    {
        // Second guard - if only 8 oscialltors, set the second 8 to always be off.
        if (RestOnSixteen && (point.y == 15))
        {
            return;
        }

        // First guard: if rest should be drawn, check that the spot isn't on 8.
        if (RestOnEight && (point.y == 7))
        {
            return;
        }

        // Both guards also apply to erasing, so cells at steps 15 or 7 are left as they are
        // instead of being cleared.
        Matrix[point.x][point.y].IsOn = value;
    }

    private Vector2Int _chosePoint()
    {
        // Integer Random.Range excludes its upper bound, so both coordinates fall in 0 to 15.
        return new Vector2Int(Random.Range(0, 16), Random.Range(0, 16));
    }

    private void _visualizeMatrix()
    {
        if (!DrawMatrix)
        {
            return;
        }

        // sanitize input
        if (Matrix == null)
        {
            return;
        }

        MatrixWidth = Matrix.Count;

        if (Matrix.Count >= 1)
        {
            MatrixHeight = Matrix[0].Count;
        }

        // draw matrix
        MatrixVisualizer = "";

        // Each pitch row becomes one text line with one character per step, so steps run left to
        // right.
        foreach (List<SequencerEement> row in Matrix)
        {
            int yOffset = 0;

            foreach (SequencerEement note in row)
            {
                // The column at _currentChordIndex - 1 is the step played last and is drawn with
                // circles. Right after the wrap the index is 0, so no column is highlighted until
                // the next beat.
                if ((_currentChordIndex - 1) == yOffset)
                {
                    if (note.IsOn)
                    {
                        MatrixVisualizer += "●";
                    }
                    else
                    {
                        MatrixVisualizer += "○";
                    }
                }
                else if (note.IsOn)
                {
                    MatrixVisualizer += "■";
                }
                else
                {
                    MatrixVisualizer += "□";
                }

                yOffset++;
            }

            MatrixVisualizer += '\n';
        }

        // flip y axis
        // first split it into lines.
        string[] lines = MatrixVisualizer.Split('\n');

        // next reverse the lines.
        System.Array.Reverse(lines, 0, lines.Length);

        // Build the output.
        MatrixVisualizer = "";
        // Exclude empty lines.
        foreach (string line in lines)
        {
            // The trailing newline leaves an empty last entry that comes first after the reversal.
            // Dropping it here makes row 0 the bottom line.
            if (line == "")
            {
                continue;
            }

            MatrixVisualizer += line + '\n';
        }
    }
}
