/*
 * Drives a whole Game through key presses and frames to check quick save and load, the save and
 * load dialogs, refused loads, the fading message lines, sound settings kept in config.json, and
 * the music controller's states and note maths. Most tests start a seeded Game, call NewGame, play
 * keys such as F5 and F9, and advance frames. They then compare what they recorded before the load
 * with what the reloaded party shows. EditWorldFile rewrites the quick save's world.json between
 * the save and the load to damage or change it. Dispose resets the static audio hook, the quit
 * flag and the master volume that some tests change, so each test starts from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveAndMusicTests : IDisposable
{
    /// <summary>
    /// Path of the quick save's world file, which EditWorldFile and the load tests read and
    /// rewrite; the character files sit beside it under characters.
    /// </summary>
    private const string QuickSaveWorld = "saves/quicksave/world.json";

    [Fact]
    public void QuickLoadPutsThePartyBackOnTheSavedCellWithItsCharacterAndTheSavedEncounters()
    {
        using var game = new Game(1);
        GameObject party = game.NewGame("Hero");
        CombatStats hero = party.transform.GetChild(0).GetComponent<CombatStats>();
        // Wounds are set before the save and changed after it, so the stat block compared after
        // the load shows whether the saved value came back.
        hero.AccumulatedWounds = 2;
        WorldEncounterSpawner spawner = Game.Find<WorldEncounterSpawner>("EncounterSpawner");
        spawner.SpawnRandomEncounter();
        // The same S key is played here and after the load, so both stat block readings are taken
        // the same way.
        game.Play("S");
        string statBlock = Game.Find<Text>("StatBlock").text;
        string[] aspects = hero.AspectList.Select(a => a.Name).ToArray();
        game.Play("Escape", "F5");
        // The cell and encounters are read right after F5, so they match what was written.
        Vector2Int savedCell = party.GetComponent<WorldPlayerMover>().CurrentBoardCoord;
        var savedEncounters = Encounters();
        Assert.True(File.Exists(QuickSaveWorld));
        Assert.True(File.Exists("saves/quicksave/characters/" + hero.Id + ".json"));

        // Everything from here on changes after the save: more wounds, another encounter and a
        // step north, all of which the load must undo.
        hero.AccumulatedWounds = 5;
        spawner.SpawnRandomEncounter();
        game.Play("Keypad8");
        game.Frames(60);
        Assert.NotEqual(savedCell, party.GetComponent<WorldPlayerMover>().CurrentBoardCoord);
        game.Play("F9", "S");

        // game.Party is read again rather than the party variable, since the load may replace the
        // party object.
        Assert.Equal(savedCell, game.Party.GetComponent<WorldPlayerMover>().CurrentBoardCoord);
        Assert.Equal(statBlock, Game.Find<Text>("StatBlock").text);
        Assert.Equal(aspects, game.Party.transform.GetChild(0).GetComponent<CombatStats>().AspectList.Select(a => a.Name));
        Assert.Equal(savedEncounters, Encounters());
    }

    [Fact]
    public void ALoadDuringAStepPutsThePartyAndWhatTheEncountersSeeOfItOnTheSavedCell()
    {
        using var game = new Game(1);
        WorldPlayerMover party = game.NewGame("Hero").GetComponent<WorldPlayerMover>();
        game.Play("F5");
        Vector2Int savedCell = party.CurrentBoardCoord;
        Vector3 savedPosition = party.transform.position;
        game.Play("Keypad8");
        game.Frames(60);
        // The second Keypad8 is pressed without waiting any frames, so F9 arrives while this step
        // is still under way.
        game.Play("Keypad8");
        Assert.NotEqual(savedCell, party.CurrentBoardCoord);

        game.Play("F9");
        game.Frames(60);

        // Three views of the party's place are checked once the load has settled: its map
        // position, the coordinate the world grid keeps for it, and its transform.
        Assert.Equal(savedCell, party.GetMapPosition());
        Assert.Equal(savedCell, Game.Find<WorldFactory>("WorldGrid").LastKnownPcBoardCoord);
        // Assert.True with == is used on the Vector3, because Unity's == compares within a small
        // tolerance rather than exactly.
        Assert.True(party.transform.position == savedPosition);
    }

    [Fact]
    public void TheSaveDialogSavesUnderTheTypedNameAndTheLoadDialogListsNewestFirstAndLoadsTheChosenSlot()
    {
        using var game = new Game(1);
        GameObject party = game.NewGame("Hero");
        // D opens the save dialog; clicking slot B, typing first and pressing Return saves under
        // that name.
        game.Play("Escape", "D", "click SaveSlotB \"first\" Return");
        Assert.Contains("Save Complete: first", Game.Messages);
        Vector2Int firstCell = party.GetComponent<WorldPlayerMover>().CurrentBoardCoord;
        game.Play("Keypad8");
        game.Frames(60);
        game.Play("Escape", "D");
        // On reopening, the dialog shows the named save in slot A, and the second save is typed
        // into slot C.
        Assert.Equal("first", Game.Find<InputField>("SaveSlotA").text);
        game.Play("click SaveSlotC \"second\" Return");
        Assert.Equal(new[] { "Save Complete: first", "Save Complete: second" }, Game.Messages);

        game.Play("Escape", "E", "A");
        // Newest first puts second above first in the load list, so pressing B picks the first
        // save.
        Assert.Equal("second", Game.Find<InputField>("LoadSlotA").text);
        Assert.Equal("first", Game.Find<InputField>("LoadSlotB").text);
        game.Play("B");

        Assert.Equal("Load Complete: first", Game.Messages.Last());
        // The first save was taken before the step north, so loading it puts the party back on
        // firstCell.
        Assert.Equal(firstCell, game.Party.GetComponent<WorldPlayerMover>().CurrentBoardCoord);
    }

    [Fact]
    public void SavingFromTheSaveDialogClosesIt()
    {
        using var game = new Game(1);
        game.NewGame("Hero");
        game.Play("Escape", "D", "A");
        Assert.StartsWith("Save Complete: ", Game.Messages.Last());
        // The dialog is found by name as a MessageDisplayControl; only whether it is still active
        // matters here.
        Assert.False(Game.Find<MessageDisplayControl>("SaveGameDialog").gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheMessageLinesFadeOutTogetherOverAboutTenSeconds()
    {
        using var game = new Game(1);
        game.NewGame("Hero");
        Text[] lines = { Game.Find<Text>("Message0"), Game.Find<Text>("Message1"), Game.Find<Text>("Message2") };
        game.Play("F5");
        // F5 writes a save message; after five seconds of frames all three lines are partly faded,
        // with alpha between 0.6 and 0.8.
        game.Frames(5 * 60);
        Assert.All(lines, line => Assert.InRange(line.color.a, 0.6f, 0.8f));
        // Six more seconds, eleven in all, leave every line fully transparent.
        game.Frames(6 * 60);
        Assert.All(lines, line => Assert.Equal(0f, line.color.a));
    }

    [Fact]
    public void AfterAQuickLoadThePartyTakesItsTurnsAgain()
    {
        using var game = new Game(1);
        game.NewGame("Hero");

        game.Play("F5", "Keypad5", "F9", "Keypad5");

        // TurnsComplete is read after the Keypad5 that follows the load, so a count above zero
        // shows turns still run.
        Assert.True(Game.Find<InitiativeTracker>("WorldGrid").TurnsComplete > 0);
    }

    [Fact]
    public void QuickLoadWithoutAQuickSaveSaysItDoesNotExist()
    {
        // Deleting the whole quicksave folder after the save leaves F9 nothing to read.
        AssertQuickLoadRefused(() => Directory.Delete("saves/quicksave", true), "does not exist");
    }

    [Theory]
    [InlineData("ReleaseVersion")]
    [InlineData("Homeworld")]
    [InlineData("Party")]
    [InlineData("EncounterList")]
    public void AWorldFileMissingASectionIsRefusedAsCorrupt(string section)
    {
        // Each case removes one top-level key of world.json after the save and before the load.
        AssertQuickLoadRefused(() => EditWorldFile(world => world.Remove(section)), "corrupt");
    }

    [Theory]
    [InlineData("Major", "2")]
    [InlineData("Minor", "1")]
    public void ASaveOfAnotherMajorOrMinorVersionIsRefusedAsIncompatible(string part, string value)
    {
        // Changing the Major or Minor field of ReleaseVersion must refuse the load, while the
        // Patch case below must not.
        AssertQuickLoadRefused(() => EditWorldFile(world => world["ReleaseVersion"][part] = value), "incompatible");
    }

    [Fact]
    public void ASaveOfAnotherPatchVersionLoads()
    {
        using var game = new Game(1);
        GameObject party = game.NewGame("Hero");
        game.Play("F5");
        Vector2Int savedCell = party.GetComponent<WorldPlayerMover>().CurrentBoardCoord;
        // Only Patch is changed, so the load must still bring the party back to savedCell.
        EditWorldFile(world => world["ReleaseVersion"]["Patch"] = "9");
        game.Play("Keypad8");
        game.Frames(60);
        game.Play("F9");
        Assert.Equal("Load Complete: quicksave", Game.Messages.Last());
        Assert.Equal(savedCell, game.Party.GetComponent<WorldPlayerMover>().CurrentBoardCoord);
    }

    [Fact]
    public void TheSoundMenuVolumeIsSavedToConfigOnLeavingTheMainMenuAndHeldByTheNextGame()
    {
        using (var game = new Game(1))
        {
            // C opens the sound menu, the slider is set to -20, and two Escapes leave the menus,
            // which writes config.json.
            game.Play("C", "slide MasterVolume -20", "Escape", "Escape");
            Assert.Equal(-20f, MixerLevel("MasterVolume"));
            Assert.Equal(-20f, (float)JObject.Parse(File.ReadAllText("config.json"))["MasterVolume"]);
            // A fresh process would read config.json; forget the value and read it back the same way.
            GameConfiguration.Instance.MasterVolume = 0;
            GameConfiguration.Instance.Load();
        }
        // The second Game starts after Load, so its slider and mixer must show the value read back
        // from config.json.
        using (var game = new Game(1))
        {
            Assert.Equal(-20f, Game.Find<Slider>("MasterVolume").value);
            Assert.Equal(-20f, MixerLevel("MasterVolume"));
        }
    }

    [Fact]
    public void LeavingTheInGameMainMenuWithEscapeSavesTheSoundSettings()
    {
        using var game = new Game(1);
        game.NewGame("Hero");
        // Here the sound menu is reached from the in-game menu, which the first Escape after
        // NewGame opens.
        game.Play("Escape", "C", "slide MasterVolume -20", "Escape", "Escape");
        Assert.True(File.Exists("config.json"));
        Assert.Equal(-20f, (float)JObject.Parse(File.ReadAllText("config.json"))["MasterVolume"]);
    }

    [Fact]
    public void MainMenuControlsShowsTheKeysAndQuitAsksTheProgramToEnd()
    {
        using var game = new Game(1);
        game.Play("B");
        // B opens the controls screen; any live Text that names the quick save key is enough.
        Assert.Contains(Program.Live<Text>(), t => t.text.Contains("Quick save: F5"));
        game.Play("Escape", "F");
        // F quits; the test checks the flag EngineLoop records, and Dispose clears it again.
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void MenuMusicSoundsFromTheStartInTimeWithNoNeighbouringNotesInAChord()
    {
        float loudest = 0;
        var ticks = new List<float>();
        using var game = new Game(1);
        MusicController music = Game.Find<MusicController>("Music");
        // Each clock tick stores Time.time, so the spacing between ticks measures the tempo.
        music.MasterClock.TickEvent.AddListener(() => ticks.Add(Time.time));
        // DrawMatrix makes the synth fill MatrixVisualizer, which the chord check below reads.
        music.MatrixSynth.DrawMatrix = true;
        game.Frames(120);
        // The audio hook is set only after two seconds of frames, so only later samples count
        // toward loudest.
        EngineLoop.AudioOut = (samples, channels) => loudest = Math.Max(loudest, samples.Max(Math.Abs));
        game.Frames(60);
        Assert.Equal(MusicControlState.PlayingStartMenuMusic, music.State);
        // A peak above 0.1 shows the music is audible, not just running.
        Assert.True(loudest > 0.1f, "loudest sample " + loudest);

        // The sequencer draws no note beside another in its chord, but for the unchecked edge rows.
        string[] rows = music.MatrixSynth.MatrixVisualizer.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Rows 1 to 13 are each compared with the row below, so rows 0 and 14 are only checked as
        // neighbours; each row holds 16 steps, and a filled or round mark counts as a note.
        for (int row = 1; row < 14; row++)
        {
            Assert.DoesNotContain(Enumerable.Range(0, 16), step => "■●".Contains(rows[row][step]) && "■●".Contains(rows[row + 1][step]));
        }
        // Ten beats at 60 a minute take ten seconds, within the rounding of a frame.
        game.Frames(10 * 60);
        // Ticks 10 and 0 are ten beats apart; the range allows two frames either way.
        Assert.InRange(ticks[10] - ticks[0], 10 - 2 * Game.FrameSeconds, 10 + 2 * Game.FrameSeconds);
    }

    [Fact]
    public void ARestEndsInSilenceAndTheIntermissionLeadsIntoARandomSongThatBuildsUp()
    {
        using var game = new Game(14);
        MusicController music = Game.Find<MusicController>("Music");
        game.NewGame("Hero");
        // EncounterChance 0 keeps a combat from breaking into the rest and changing the music.
        Game.Find<ModeSwitcher>("GameManager").EncounterChance = 0;
        game.Play("R");
        Assert.Equal(MusicControlState.PlayingRestMusic, music.State);
        // The rest music has ended by five frames after twelve seconds.
        game.Frames(12 * 60 + 5);
        Assert.Equal(MusicControlState.SilenceBetweenSongs, music.State);

        // Sixty beats at 60 a minute, after the rest's last beat of 1.5 seconds.
        game.Frames(61 * 60 + 30);
        Assert.Equal(MusicControlState.PlayingRandomSong, music.State);
        // A second component joins after two measures.
        game.Frames((2 * music.BeatRandomizer.MeasureLength + 1) * 3600 / music.MasterClock.BPM);
        Assert.Equal(MusicControlState.PlayingRandomSongSecondComp, music.State);
    }

    [Fact]
    public void CombatPlaysTheIntroChimeThenTheCombatMusic()
    {
        using var game = new Game(1);
        MusicController music = Game.Find<MusicController>("Music");
        Vector2Int cell = game.NewGame("Hero").GetComponent<WorldPlayerMover>().CurrentBoardCoord;
        Vector2Int north = WorldPlayerMover.GetAdjacentHexCoordinates(cell, MoveDirection.North);
        Vector3 position = Game.Find<WorldFactory>("WorldGrid").GetWorldPosOfTile(north);
        // The Goblins encounter is placed on the cell north of the party, so the Keypad8 step runs
        // into it.
        Game.Find<WorldEncounterSpawner>("EncounterSpawner").SpawnSerializedEncoutner(new EncounterSaveData { BoardCoord = north, EncounterName = "Goblins", WorldPosition = position });

        game.Play("Keypad8");
        // The chime state begins within the same Play call as the step.
        Assert.Equal(MusicControlState.PlayingCombatIntro, music.State);
        game.Frames(60);
        Assert.Equal(MusicControlState.PlayingCombatIntro, music.State);
        // After a second still in the intro, up to 70 more frames are stepped one at a time until
        // the state changes.
        for (int frame = 0; frame < 70 && music.State == MusicControlState.PlayingCombatIntro; frame++)
        {
            game.Frames(1);
        }
        Assert.Equal(MusicControlState.PlayingCombatMusic, music.State);
        // The beat machine's new measure walks a step at a time; a tick in that frame may have moved its first note to the end.
        List<NaturalNotes> notes = music.BeatRandomizer.NoteList;
        // Indices 1 to Count - 2 compare each note with the one before it, which leaves out the
        // last note that such a tick may have moved.
        Assert.All(Enumerable.Range(1, notes.Count - 2), i => Assert.Equal(1, Math.Abs(notes[i] - notes[i - 1])));
    }

    [Fact]
    public void ANewGameBringsInTheFirstSongsDroneAfterThirtyBeats()
    {
        using var game = new Game(1);
        MusicController music = Game.Find<MusicController>("Music");
        game.NewGame("Hero");
        Assert.Equal(MusicControlState.PlayingFirstSong, music.State);

        // The menu tempo of 60 beats a minute carries into the game.
        game.Frames(31 * 60);

        // Thirty-one seconds at 60 beats a minute is 31 beats, one beyond the thirty the drone
        // waits for.
        Assert.Equal(MusicControlState.PlayingFirstSongDrone, music.State);
    }

    [Fact]
    public void EachNoteAndOctaveConvertsToAFrequencyAndBack()
    {
        // A 4 at 440 Hz anchors the scale; then every note from octave 0 to 8 must come back
        // unchanged through FrequencyToNote and GetOctave.
        Assert.Equal(440f, TuringMachine.NoteToFrequency(NaturalNotes.A, 4));
        foreach (NaturalNotes note in Enum.GetValues<NaturalNotes>())
        {
            for (int octave = 0; octave <= 8; octave++)
            {
                float frequency = TuringMachine.NoteToFrequency(note, octave);
                Assert.Equal(note, TuringMachine.FrequencyToNote(frequency));
                Assert.Equal(octave, TuringMachine.GetOctave(frequency));
            }
        }
    }

    /// <summary>
    /// Key C leaves B 4 unchanged, D moves A 4 one step up to B 4, and E moves A 4 two steps, past
    /// B, to C 5; C 0 with key B moves six steps to B 0.
    /// </summary>
    [Theory]
    [InlineData(NaturalNotes.A, 4, NaturalNotes.D, NaturalNotes.B, 4)]
    [InlineData(NaturalNotes.A, 4, NaturalNotes.E, NaturalNotes.C, 5)]
    [InlineData(NaturalNotes.B, 4, NaturalNotes.C, NaturalNotes.B, 4)]
    [InlineData(NaturalNotes.B, 3, NaturalNotes.G, NaturalNotes.F, 4)]
    [InlineData(NaturalNotes.C, 0, NaturalNotes.B, NaturalNotes.B, 0)]
    public void AdjustingByKeyShiftsTheNoteAndWrapsPastBIntoTheNextOctave(NaturalNotes note, int octave, NaturalNotes key, NaturalNotes expected, int expectedOctave)
    {
        float adjusted = TuringMachine.AdjustNotesByKey(TuringMachine.NoteToFrequency(note, octave), key);
        Assert.Equal(TuringMachine.NoteToFrequency(expected, expectedOctave), adjusted);
    }

    /// <summary>
    /// xUnit calls Dispose after each test, putting back the static audio hook, quit flag and
    /// master volume that some tests change.
    /// </summary>
    public void Dispose()
    {
        EngineLoop.AudioOut = null;
        EngineLoop.QuitRequested = false;
        GameConfiguration.Instance.MasterVolume = 0;
    }

    /// <summary>Quick saves, applies the damage to the save, moves, then checks F9 refuses it and keeps the world.</summary>
    private static void AssertQuickLoadRefused(Action damageSave, string reason)
    {
        using var game = new Game(1);
        GameObject party = game.NewGame("Hero");
        game.Play("F5");
        damageSave();
        // The step after damaging the save moves the party away, so a refused load must leave it
        // on this new cell.
        game.Play("Keypad8");
        game.Frames(60);
        Vector2Int cell = party.GetComponent<WorldPlayerMover>().CurrentBoardCoord;
        Transform hero = party.transform.GetChild(0);
        game.Play("F9");
        Assert.Contains(Game.Messages, m => m.Contains("Load failed!") && m.Contains(reason));
        Assert.Equal(cell, game.Party.GetComponent<WorldPlayerMover>().CurrentBoardCoord);
        // Assert.Same on the first child shows that the refused load kept the same hero object
        // rather than rebuilding the party.
        Assert.Same(hero, game.Party.transform.GetChild(0));
    }

    /// <summary>
    /// Parses the quick save world file, lets the caller change the JObject, and writes it back as
    /// indented JSON.
    /// </summary>
    private static void EditWorldFile(Action<JObject> edit)
    {
        JObject world = JObject.Parse(File.ReadAllText(QuickSaveWorld));
        edit(world);
        File.WriteAllText(QuickSaveWorld, world.ToString());
    }

    /// <summary>
    /// Lists the active encounter mobs under WorldMobs by name and cell in child order, so two
    /// calls are equal only when the same encounters stand on the same cells in the same order.
    /// </summary>
    private static List<(string, Vector2Int)> Encounters()
    {
        return Game.Find<Transform>("WorldMobs").Cast<Transform>()
            .Where(m => m.gameObject.activeSelf && WorldMobMover.IsEncounterMob(m))
            .Select(m => (m.name, m.GetComponent<WorldMobMover>().CurrentBoardCoord)).ToList();
    }

    /// <summary>
    /// Reads an exposed parameter of the music controller's mixer and returns it without checking
    /// whether GetFloat found it.
    /// </summary>
    private static float MixerLevel(string parameter)
    {
        Game.Find<MusicController>("Music").CentralMixer.GetFloat(parameter, out float level);
        return level;
    }
}
