using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class WorldSave
{
    // Version number always has to be in
    // this class so new binary doesn't
    // attempt to load a corrupt file from
    // an old one.
    public Version ReleaseVersion;

    public GameBoard Homeworld;

    public PlayerPartySaveData Party;

    public List<EncounterSaveData> EncounterList;

    /// <summary>
    /// WorldSave does not derive from MonoBehaviour, so Unity never calls these methods.
    /// </summary>
    void Start() { }
    void Update() { }
}
