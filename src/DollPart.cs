/*
 * Holds data for one doll part: a sprite, a gender assignment and a hand position for each hand,
 * with no behavior.
 */
using UnityEngine;

public class DollPart : MonoBehaviour
{

    public Sprite SpriteRef;

    public Gender GenderAssignment;

    public HandPosition OffHand;

    public HandPosition MainHand;

    public enum Gender { None, Male, Female }

    public enum HandPosition { Null, Missing, High, Low, Akimbo }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
