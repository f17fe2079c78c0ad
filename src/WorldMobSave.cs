using UnityEngine;

public class WorldMobSave : MonoBehaviour
{
    /// <summary>
    /// Set when saved; null until then.
    /// </summary>
    public string           ObjectName = null;
    public Vector2Int       BoardCoords;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
