/*
 * Each frame, copies the world grid's cell size and gap and, when Space is pressed, stores the
 * mouse's world position. It then writes OriginalMethod's result for that position into
 * OriginalCalculation; OriginalMethod returns Vector2Int.zero for any input.
 */
using UnityEngine;

public class PointerGridGuide : MonoBehaviour
{
    public WorldFactory GameWorld;

    public Vector3 WorldSpace;
    public Vector2Int OriginalCalculation;
    public Vector2Int NewCalculation;
    public Vector3 CellSize;
    public Vector3 CellGap;



    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

        CellSize = GameWorld.WorldGrid.cellSize;
        CellGap = GameWorld.WorldGrid.cellGap;

        if (Input.GetKeyDown(KeyCode.Space))
        {
            Vector3 screenPos = Input.mousePosition;
            WorldSpace = Camera.main.ScreenToWorldPoint(screenPos);
        }

        OriginalCalculation = OriginalMethod(WorldSpace);

    }

    private Vector2Int OriginalMethod(Vector3 worldSpace)
    {
        return Vector2Int.zero;
    }
    


}
