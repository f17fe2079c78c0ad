using UnityEngine;

/// <summary>
/// Holds the character's token appearance data so it can be saved and the sprite rebuilt.
/// </summary>
public class TokenDataHolder : MonoBehaviour
{
    public CharacterTokenSaveData TokenData;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
