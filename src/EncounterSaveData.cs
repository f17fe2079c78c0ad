using UnityEngine;

/// <summary>
/// Saved form of a world encounter: the blueprint name that rebuilds it and where it stands.
/// </summary>
[System.Serializable]
public class EncounterSaveData
{
    public Vector2Int BoardCoord;
    public string EncounterName;
    public Vector3 WorldPosition;
}
