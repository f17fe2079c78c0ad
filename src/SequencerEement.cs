using UnityEngine;

// Sequencer loop element
   public class SequencerEement
    {
        // Sequencer Parameters
        public NaturalNotes Note;
        public int Octave;
        public VariableFrequencyOscillator Source;
        public bool IsOn;

        /// <summary>
        /// A plain class with no base type, so Start and Update are never called by Unity.
        /// </summary>
        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
