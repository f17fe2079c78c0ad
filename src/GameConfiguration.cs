/*
 * Keeps volumes, key bindings, terrain noise thresholds, speeds and biome colours in one lazily
 * built singleton that is saved as JSON with Json.NET. The first read of Instance builds a default
 * object and calls Load, which replaces _instance with a deserialized copy when config.json exists
 * and otherwise keeps the defaults. Save writes the current object to the same file and records a
 * line in MessageHistory.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class GameConfiguration {
    public float MasterVolume;
    public float MusicVolume;
    public float EffectsVolume;
    
    public KeyCode CameraNorth = KeyCode.UpArrow;
    public KeyCode CameraSouth = KeyCode.DownArrow;
    public KeyCode CameraWest  = KeyCode.LeftArrow;
    public KeyCode CameraEast  = KeyCode.RightArrow;

    // Zoom in and out
    public KeyCode ZoomOut = KeyCode.PageUp;
    public KeyCode ZoomIn = KeyCode.PageDown;
    
    // Movement
    public KeyCode MoveNorth = KeyCode.Keypad8;
    public KeyCode MoveSouth = KeyCode.Keypad2;
    public KeyCode MoveEast = KeyCode.Keypad6;
    public KeyCode MoveWest = KeyCode.Keypad4;
    public KeyCode MoveNW = KeyCode.Keypad7;
    public KeyCode MoveNE = KeyCode.Keypad9;
    public KeyCode MoveSW = KeyCode.Keypad1;
    public KeyCode MoveSE = KeyCode.Keypad3;
    
    public KeyCode Wait = KeyCode.Keypad5;
    public KeyCode ClearCommandQueue = KeyCode.Escape;
    public KeyCode Inventory = KeyCode.I;
    public KeyCode Rest = KeyCode.R;
    public KeyCode Stats = KeyCode.S;
    
    public KeyCode Quicksave = KeyCode.F5;
    public KeyCode Quickload = KeyCode.F9;

    /// <summary>
    /// Json.NET skips fields marked NonSerialized, so Save never writes this field or the other
    /// marked ones, and they keep their initializer values after Load.
    /// </summary>
    [System.NonSerialized] public float HeightNoiseScale = .1f;
    public float TemperatureNoiseScale = .05f;
    public float RainfallNoiseScale = .05f;
    public float SeaLevel = .35f;
    public float VegetationLevel = .7f;
    public float SnowLevel = .85f;

    [NonSerialized] public float MobMoveSpeed = 10f;
    [NonSerialized] public int MaxMobMoveAttempts = 20;
    [NonSerialized] public float KeyboardPanSpeed = 10f;
    [NonSerialized] public float KeyboardZoomSpeed = 10f;
    
    [NonSerialized] public Color SeaTileColor = Color.blue;
    [NonSerialized] public Color PlainsTileColor = Color.green;
    [NonSerialized] public Color MountainTileColor = new Color(0.4f, 0.25f, 0f, 1);
    [NonSerialized] public Color PeaksTileColor = Color.white;
    [NonSerialized] public Color ForestTileColor = new Color(0f, 0.3f, 0.12f, 1);
    [NonSerialized] public Color SwampTileColor = new Color(0f, 0.6f, 0.4f, 1);
    [NonSerialized] public Color TrundraTileColor = new Color(0.8f, 0.85f, 1f, 1);
    [NonSerialized] public Color DesertTileColor = new Color(1f, 0.85f, 0.5f, 1);
    
    // =============================================================================
    // Singleton
    // =============================================================================
    private static GameConfiguration _instance;
    public static GameConfiguration Instance {
        get {
            // if this is the first time this instance is referenced, create new instance
            if (_instance == null) {
                _instance = new GameConfiguration();
                // Load assigns _instance itself, so when the file exists the object built on the
                // line above is dropped and the getter returns the deserialized one instead.
                _instance.Load();
            }
            
            return _instance;
        }
    }

    private GameConfiguration() {
        
        
    }
    
    // =============================================================================
    // Save/load/ make
    // =============================================================================
    private string ConfigFile = "config.json";
    
    
    public void Save() {
        string saveFile = JsonConvert.SerializeObject(this);
        // The path is relative, so it resolves against the process working directory, and Load
        // reads from that same place.
        File.WriteAllText(ConfigFile, saveFile);
        MessageHistory.Instance.Record($"Saved config.");
    }

    /// <summary>
    /// Calling Load directly on an instance replaces the singleton but leaves that instance
    /// unchanged, so references taken earlier keep the old values; a missing file changes nothing.
    /// </summary>
    public void Load() {
        if (!File.Exists(ConfigFile)) {
            return;
        }
        
        string configJson = File.ReadAllText(ConfigFile);
        // Fields absent from the file keep their initializer defaults, and Json.NET's default
        // settings store the KeyCode values as enum numbers.
        _instance = JsonConvert.DeserializeObject<GameConfiguration>(configJson);
    }
}
