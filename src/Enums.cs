/*
 * Shared enums for movement directions, inventory slots, biome kinds, log categories, aspect
 * kinds, note names and music playback states.
 */
using UnityEngine;

/// <summary>
/// Each value matches its key on a numeric keypad, so 8 is up, 2 is down and the center 5 means
/// Wait.
/// </summary>
public enum MoveDirection {
    NorthWest = 7,
    NorthEast = 9,
    SouthWest = 1,
    SouthEast = 3,
    North = 8,
    East = 6,
    South = 2,
    West = 4,
    Wait = 5
}

public enum InventorySlot { PackOnly, Mainhand, Offhand, Armor }

/// <summary>
/// NullBiome is 0, so it is the default for an unassigned BiomeType field.
/// </summary>
public enum BiomeType { NullBiome, Sea, Plains, Mountains, Peaks, Forest, Swamp, Tundra, Desert };
public enum LogLevel { Info, Combat, Movement, Action };
public enum AspectType { Characteristic, Item, Condition }
public enum NaturalNotes { C, D, E, F, G, A, B }
public enum MusicControlState {
    InitialState,
    PlayingStartMenuMusic,
    PlayingFirstSong,
    PlayingFirstSongDrone,
    PlayingFirstSongSynth,
    ClosingFirstSongSynth,
    ClosingFirstSongDrums,
    EndingSong,
    SilenceBetweenSongs,
    PlayingRandomSong,
    PlayingRandomSongSecondComp,
    PlayingRandomSongThirdComp,
    ClosingRandomSongThirdComp,
    ClosingFirstRandomSongComponent,
    PlayingCombatIntro,
    PlayingCombatMusic,
    PlayingWinMusic,
    PlayingDeathMusic,
    PlayingRestMusic
}
