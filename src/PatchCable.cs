using UnityEngine;

// Value relay, so that VFOs can listen to Turing Machines etc
// Allows wiring diagrams opposite from the sound flow, which
// although physically unnatural allows for thinking in terms of cause/affect 
// instead of flow of causality.
public class PatchCable : MonoBehaviour
{
    // I/O Ports
    public float Frequency;
    /// <summary>
    /// Written by TuringMachine each tick and read by listeners; holds no logic of its own.
    /// </summary>
    public int Step;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
