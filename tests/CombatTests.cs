/*
 * Drives combat through the Game harness: entering battle from the world map, initiative order,
 * attacks, obstacles, fleeing, winning, losing, resting and ambushes. It also checks CombatStats
 * totals and save data directly. Most tests call StartCombat or EnterCombat, which spawn a
 * Skeletons encounter north of the party and step into it. They then alternate UntilHeroTurn,
 * which plays frames until the hero may act, with Act, which presses a key and plays on until the
 * turn count moves. Every frame loop has a bound, so a stalled scene ends in a failed assertion
 * rather than a hang. Field, Turns and Mobs look their scene objects up again on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// This is the number of frames played to let a rest run its course; the ambush loop also uses
    /// it as its upper bound.
    /// </summary>
    private const int RestFrames = 12 * 60 + 5;

    /// <summary>
    /// Each entry reads one derived total, so comparing whole dictionaries shows both that one
    /// total moved and that no other did.
    /// </summary>
    private static readonly Dictionary<string, Func<CombatStats, int>> Totals = new Dictionary<string, Func<CombatStats, int>>
    {
        ["HitPoints"] = s => s.GetTotalHitPoints(),
        ["Armor"] = s => s.TotalArmorMod,
        ["Initiative"] = s => s.Initiative,
        ["Melee"] = s => s.Melee,
        ["MeleeDamage"] = s => s.MeleeDamage,
        ["WakeChance"] = s => s.WakeChance,
        ["Speed"] = s => s.Speed,
        ["HitDice"] = s => s.HitDice
    };

    [Fact]
    public void WalkingIntoAWanderingEncounterStartsTurnBasedCombatOnTheBattlefield()
    {
        using var game = new Game(3);
        CombatPlayerMover hero = StartCombat(game);

        Assert.False(Game.Find<Transform>("World").gameObject.activeSelf);
        // The battlefield tilemap holds 11 × 12 = 132 tiles.
        Assert.Equal(11 * 12, Game.Find<UnityEngine.Tilemaps.Tilemap>("CombatTilemap").Tiles.Count());
        List<Transform> skeletons = Mobs.Cast<Transform>().Where(m => m.name == "Skeleton").ToList();
        Assert.NotEmpty(skeletons);
        Assert.Contains("Hero", Game.Find<Text>("PlayerCombatPanel").text);
        Assert.Contains("Skeleton", Game.Find<Text>("MobCombatPanel").text);
        // The text view must contain the H and S letters for the combatants.
        string view = Program.DrawView();
        Assert.Contains("H", view);
        Assert.Contains("S", view);

        UntilHeroTurn(game);
        int turns = Turns.TurnsComplete;
        // The first neighbouring hex that is on the map and empty is used, so the step cannot be
        // refused.
        MoveDirection toward = FreeDirection(hero);
        Vector2Int target = WorldPlayerMover.GetAdjacentHexCoordinates(Tile(hero), toward);
        Act(game, Key(toward));
        UntilHeroTurn(game);
        Assert.Equal(target, Tile(hero));
        // One hero step ends a turn, and each skeleton then takes one before the hero acts again;
        // with 3 skeletons the count rises by 4.
        Assert.Equal(turns + 1 + skeletons.Count, Turns.TurnsComplete);
    }

    [Fact]
    public void WalkingIntoAFreshEncounterAttacksItFromTheNextHex()
    {
        using var game = new Game(4);
        WorldPlayerMover party = game.NewGame("Hero").GetComponent<WorldPlayerMover>();
        Vector2Int start = party.CurrentBoardCoord;
        SpawnNorthOfParty(game, "Skeletons");

        // The party steps north into the adjacent encounter, attacks it and stays on its own hex.
        game.Play("Keypad8");

        Assert.Contains("Player attacks!", Game.Messages);
        Assert.Equal(start, party.CurrentBoardCoord);
    }

    [Fact]
    public void ACrawlingClawFightsWithItsClaw()
    {
        using var game = new Game(3);
        game.NewGame("Hero");
        SpawnNorthOfParty(game, "Claws");
        game.Play("Keypad8");

        Assert.Equal("Claw", Game.Find<CombatStats>("CrawlingClaw").GetBestDamageAspect().Name);
    }

    [Theory]
    [InlineData(100, false)]
    [InlineData(-100, true)]
    public void TurnsGoByInitiativeFromHighestToLowest(int heroInitiative, bool heroLast)
    {
        using var game = new Game(6);
        // An initiative of 100 or -100 puts the hero first or last in the order.
        game.NewGame("Hero").transform.GetChild(0).GetComponent<CombatStats>().BaseInitiative = heroInitiative;
        EnterCombat(game);

        UntilHeroTurn(game);

        // Only children that carry CombatMobAI count as mobs, so any other child of CombatMobs is
        // skipped.
        int mobs = Mobs.Cast<Transform>().Count(m => m.GetComponent<CombatMobAI>() != null);
        // If the hero is last, every mob finishes a turn before the hero's first; if first, none
        // does.
        Assert.Equal(heroLast ? mobs : 0, Turns.TurnsComplete);
    }

    [Fact]
    public void EachMobStartsOnATileOfItsOwn()
    {
        using var game = new Game(2);
        StartCombat(game);

        List<Vector2Int> tiles = Mobs.Cast<Transform>().Where(m => m.GetComponent<CombatMobAI>() != null).Select(m => Tile(m)).ToList();
        Assert.True(tiles.Count > 1);
        // The distinct list equals the full list only when no two mobs share a tile.
        Assert.Equal(tiles.Distinct(), tiles);
    }

    [Fact]
    public void SteppingOntoAnAdjacentMobAttacksItInsteadOfEntering()
    {
        using var game = new Game(7);
        CombatPlayerMover hero = StartCombat(game);
        // A thousand base hit points keep the hero alive through the whole attack loop.
        hero.PlayerStats.BaseHitPoints = 1000;
        CombatStats mob = WaitForAdjacentMob(game, hero);
        Vector2Int start = Tile(hero), mobTile = Tile(mob);
        int wounds = mob.AccumulatedWounds;

        // The loop makes up to 40 attacks and stops at the first one that wounds, since a miss
        // leaves the count unchanged.
        for (int attack = 0; attack < 40 && mob.AccumulatedWounds == wounds; attack++)
        {
            int logged = Game.Messages.Count();
            Act(game, Key(Toward(start, mobTile)));
            UntilHeroTurn(game);
            // ElementAt(logged) is the first message added by this turn's attack.
            string message = Game.Messages.ElementAt(logged);
            Match hit = Regex.Match(message, "^Hero (hits Skeleton for (\\d+) damage! |misses!)$");
            Assert.True(hit.Success, message);
            // A hit adds its logged damage to the wounds and a miss adds 0; for example, 0 wounds
            // and a hit for 4 give 4.
            Assert.Equal(wounds + (hit.Groups[2].Success ? int.Parse(hit.Groups[2].Value) : 0), mob.AccumulatedWounds);
        }

        Assert.NotEqual(wounds, mob.AccumulatedWounds);
        Assert.Equal(start, hero.GetMapPosition());
        // Neither side moves: the hero stays on its hex and the mob keeps its tile.
        Assert.Equal(mobTile, Tile(mob));
    }

    [Theory]
    [InlineData("Boulder", "BlockedSound", false, false)]
    [InlineData("Cactus", "BlockedSound", true, false)]
    [InlineData("Rough", "RoughSound", false, true)]
    public void AnObstacleRefusesTheFirstStepAndOnlyRoughGroundGivesWayToTheSecond(string kind, string sound, bool hurts, bool entersOnSecondTry)
    {
        using var game = new Game(8);
        CombatPlayerMover hero = StartCombat(game);
        hero.PlayerStats.BaseHitPoints = 1000;
        UntilHeroTurn(game);
        Vector2Int start = Tile(hero);
        MoveDirection toward = FreeDirection(hero);
        Vector2Int target = WorldPlayerMover.GetAdjacentHexCoordinates(start, toward);
        // The obstacle goes on the free neighbour the hero will try to enter.
        Deploy(kind, target);
        AudioSource refusal = Game.Find<AudioSource>(sound);
        // The sound is stopped first, so isPlaying afterwards shows that this step played it.
        refusal.Stop();
        int turns = Turns.TurnsComplete;

        game.Play(Key(toward));

        Assert.True(refusal.isPlaying);
        Assert.Equal(hurts, hero.PlayerStats.AccumulatedWounds > 0);
        Assert.Equal(hurts, Game.Messages.Contains("Ouch!"));
        Assert.Equal(start, hero.GetMapPosition());
        // The turn started by the refused step is allowed to play out before the second try.
        FinishTurn(game, turns);
        UntilHeroTurn(game);
        Assert.Equal(start, Tile(hero));
        Act(game, Key(toward));
        // Only rough ground lets the hero in on the second try; a boulder or cactus keeps
        // refusing.
        Assert.Equal(entersOnSecondTry ? target : start, Tile(hero));
    }

    [Fact]
    public void WalkingOffTheEdgeOfTheBattlefieldFleesToTheWorldMap()
    {
        using var game = new Game(9);
        CombatPlayerMover hero = StartCombat(game, out GameObject encounter);

        Flee(game, hero);

        Assert.Contains("Hero flees combat!", Game.Messages);
        Assert.True(Game.Find<Transform>("World").gameObject.activeSelf);
        // The fleeing hero is reparented under the party.
        Assert.Equal(game.Party.transform, hero.transform.parent);
        Assert.Empty(Mobs.Cast<Transform>());
        // A destroyed Unity object compares equal to null, so the encounter object has been
        // destroyed.
        Assert.True(encounter == null);
    }

    [Fact]
    public void ASecondKeyPressedDuringTheStepDoesNotUndoIt()
    {
        using var game = new Game(10);
        CombatPlayerMover hero = StartCombat(game);
        UntilHeroTurn(game);
        MoveDirection toward = FreeDirection(hero);
        Vector2Int target = WorldPlayerMover.GetAdjacentHexCoordinates(Tile(hero), toward);

        // Both presses go in one Play string, so the second arrives while the first step is still
        // under way.
        game.Play(Key(toward) + " " + Key(toward));
        // Thirty more frames let the step finish before its end tile is checked.
        game.Frames(30);

        Assert.Equal(target, Tile(hero));
        Assert.Equal(target, hero.GetMapPosition());
    }

    [Fact]
    public void AMobThatRunsOffTheBattlefieldTakesNoStepAfterIt()
    {
        using var game = new Game(21);
        CombatPlayerMover hero = StartCombat(game);
        // Walled in by boulders, the hero is out of reach, so the mobs wander.
        int ring = 0;
        // Each boulder needs its own scene obstacle, so ring numbers them Obstacle0, Obstacle1 and
        // so on.
        foreach (Vector2Int tile in Neighbours(Tile(hero)).Distinct()) Deploy("Boulder", tile, "Obstacle" + ring++);
        AudioSource step = Game.Find<AudioSource>("MoveSound");

        for (int frame = 0; frame < 20000 && !Game.Messages.Any(m => m.EndsWith(" flees combat!")); frame++)
        {
            // The move sound is stopped at the start of every frame, so at the end isPlaying
            // reflects only the frame in which a mob fled.
            step.Stop();
            // On the hero's turn Keypad5 is pressed to wait; otherwise a single frame is played.
            if (Turns.IsPlayerTurn) game.Play("Keypad5");
            else game.Frames(1);
        }

        Assert.Contains(Game.Messages, m => m.EndsWith(" flees combat!"));
        Assert.False(step.isPlaying);
    }

    [Fact]
    public void KillingTheLastMobWinsAndRecallsThePartyToTheWorldMap()
    {
        using var game = new Game(11);
        CombatPlayerMover hero = StartCombat(game, out GameObject encounter);
        hero.PlayerStats.BaseHitPoints = 1000;

        for (int turn = 0; turn < 60 && Field.gameObject.activeSelf; turn++)
        {
            CombatStats mob = WaitForAdjacentMob(game, hero);
            // A null mob means combat ended while waiting, so no attack is made.
            if (mob != null) Act(game, Key(Toward(Tile(hero), Tile(mob))));
        }
        // One more frame lets the return to the world map finish.
        game.Frames(1);

        Assert.Contains("Hero wins!", Game.Messages);
        Assert.True(Game.Find<Transform>("World").gameObject.activeSelf);
        Assert.False(Field.gameObject.activeSelf);
        Assert.Equal(game.Party.transform, hero.transform.parent);
        // Back on the world map the hero stays a child of the party but is inactive.
        Assert.False(hero.gameObject.activeSelf);
        Assert.Empty(Mobs.Cast<Transform>());
        Assert.True(encounter == null);
    }

    [Fact]
    public void LosingTheLastCharacterShowsGameOverAndSpaceReloadsTheMainMenu()
    {
        using var game = new Game(12);
        CombatPlayerMover hero = StartCombat(game);
        // The hero is left with one hit point.
        hero.PlayerStats.AccumulatedWounds = hero.PlayerStats.GetTotalHitPoints() - 1;
        GameOverControl gameOver = Game.Find<GameOverControl>("GameOverScreen");

        for (int turn = 0; turn < 300 && Field.gameObject.activeSelf; turn++)
        {
            UntilHeroTurn(game);
            // The hero only waits, leaving the skeletons to land the final blow.
            if (Field.gameObject.activeSelf) Act(game, "Keypad5");
        }

        Assert.Contains("Hero is defeated!", Game.Messages);
        Assert.True(gameOver.gameObject.activeInHierarchy);
        Assert.NotEmpty(gameOver.GameOverText.text);
        // Space reloads the main menu, and the party is gone.
        game.Play("Space");
        Assert.Null(game.Party);
        Assert.True(Game.Find<MenuControl>("MainMenu").gameObject.activeInHierarchy);
        Assert.Equal("Main Menu", Game.Find<Text>("MainMenuTitle").text);
    }

    [Fact]
    public void ACactusThatKillsTheLastCharacterAlsoEndsTheGame()
    {
        using var game = new Game(13);
        CombatPlayerMover hero = StartCombat(game);
        UntilHeroTurn(game);
        MoveDirection toward = FreeDirection(hero);
        Deploy("Cactus", WorldPlayerMover.GetAdjacentHexCoordinates(Tile(hero), toward));
        // The cactus sits next to the hero, who has one hit point left, so stepping into it is
        // fatal.
        hero.PlayerStats.AccumulatedWounds = hero.PlayerStats.GetTotalHitPoints() - 1;

        game.Play(Key(toward));

        Assert.Contains("Hero has been killed!", Game.Messages);
        Assert.True(Game.Find<GameOverControl>("GameOverScreen").gameObject.activeInHierarchy);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RestingByTheCampfireHealsTheSleepersWhoIgnoreTheKeysAndReturnsToTheWorld(bool afterCombat)
    {
        using var game = new Game(14);
        GameObject party = game.NewGame("Hero");
        CombatStats hero = party.transform.GetChild(0).GetComponent<CombatStats>();
        if (afterCombat)
        {
            hero.BaseHitPoints = 1000;
            // In the afterCombat case the hero flees a fight first, so the rest starts after a
            // return from battle.
            Flee(game, EnterCombat(game));
            game.Frames(60);
        }
        hero.AccumulatedWounds = 3;
        // An encounter chance of 0 keeps an ambush from interrupting the rest.
        Game.Find<ModeSwitcher>("GameManager").EncounterChance = 0;

        game.Play("R");

        Assert.True(Game.Find<ObstacleProperties>("Campfire").gameObject.activeInHierarchy);
        // The resting hero sits under CombatMobs while asleep by the campfire.
        Assert.Equal(Mobs, hero.transform.parent);
        Assert.True(hero.HasCondition("Asleep"));
        Assert.Contains("Asleep", Game.Find<Text>("PlayerCombatPanel").text);
        Vector3 camp = hero.transform.position;
        // The sleeper ignores the movement keys and S: its position holds, no turn is taken and
        // the stat panel stays shut.
        game.Play("Keypad8", "Keypad2", "Keypad4", "Keypad6", "S");
        Assert.True(hero.transform.position == camp);
        Assert.False(Turns.IsPlayerTurn);
        Assert.False(Game.Find<StatDisplay>("StatPanel").gameObject.activeSelf);
        // When the rest frames have run, the wounds are healed, the hero is awake and back under
        // the party, and the world is shown.
        game.Frames(RestFrames);
        Assert.Equal(0, hero.AccumulatedWounds);
        Assert.False(hero.HasCondition("Asleep"));
        Assert.Equal(party.transform, hero.transform.parent);
        Assert.True(Game.Find<Transform>("World").gameObject.activeSelf);
    }

    [Fact]
    public void AnAmbushTurnsTheRestIntoCombatWithTheSleepers()
    {
        using var game = new Game(15);
        CombatStats hero = game.NewGame("Hero").transform.GetChild(0).GetComponent<CombatStats>();
        // A raised encounter chance lets an ambush interrupt the rest.
        Game.Find<ModeSwitcher>("GameManager").EncounterChance = 6;

        game.Play("R");
        // Frames are played one at a time until "Ambush!" is logged, or until a full rest has
        // passed.
        for (int frame = 0; frame < RestFrames && !Game.Messages.Contains("Ambush!"); frame++)
        {
            game.Frames(1);
        }

        Assert.False(Game.Find<Transform>("World").gameObject.activeSelf);
        Assert.Equal(Mobs, hero.transform.parent);
        Assert.Contains(Mobs.Cast<Transform>(), m => m.GetComponent<CombatMobAI>() != null);
        Assert.Contains("Asleep", Game.Find<Text>("PlayerCombatPanel").text);
        Assert.NotEmpty(Game.Find<Text>("MobCombatPanel").text);
        UntilHeroTurn(game);
        Assert.True(Turns.IsPlayerTurn);
        // Only a natural 20 wakes the hero now.
        Aspect deepSleep = new Aspect("Deep Sleep", AspectType.Condition);
        deepSleep.Data["Wake Chance"] = -100;
        hero.AddCondition(deepSleep);
        // Even on the hero's turn S opens no stat panel, and the hero stays asleep.
        game.Play("S");
        Assert.True(hero.HasCondition("Asleep"));
        Assert.False(Game.Find<StatDisplay>("StatPanel").gameObject.activeSelf);
    }

    [Fact]
    public void AHitWakesAnAmbushedSleeperWhoseGearHitPointsStillCount()
    {
        using var game = new Game(17);
        CombatStats hero = game.NewGame("Hero").transform.GetChild(0).GetComponent<CombatStats>();
        Game.Find<ModeSwitcher>("GameManager").EncounterChance = 6;
        game.Play("R");
        game.Frames(RestFrames);
        Aspect mail = new Aspect("Mail", AspectType.Item);
        mail.Data["Hit Point Mod"] = 100;
        // Armor with a large hit point mod is slotted, and wounds are then set to the hero's
        // total; the assertions expect the first blow not to defeat the hero.
        hero.GetComponent<Inventory>().ArmorSlot = mail;
        hero.AccumulatedWounds = hero.GetTotalHitPoints();
        int logged = Game.Messages.Count();

        // Up to 6000 frames are played, stopping at the first newly logged message with a hit on
        // the hero.
        for (int frame = 0; frame < 6000 && !Game.Messages.Skip(logged).Any(m => m.Contains(" hits Hero ")); frame++)
        {
            // Keeps the hero asleep until the first blow, whatever its wake rolls.
            if (!hero.HasCondition("Asleep")) hero.AddCondition(AspectFactory.CreateAsleepCondition());
            game.Frames(1);
        }

        Assert.Contains(Game.Messages.Skip(logged), m => m.Contains(" hits Hero "));
        Assert.DoesNotContain("Hero is defeated!", Game.Messages);
        Assert.False(hero.HasCondition("Asleep"));
        Assert.DoesNotContain("Asleep", Game.Find<Text>("PlayerCombatPanel").text);
    }

    [Theory]
    [InlineData("Hearty", "HitPoints")]
    [InlineData("Evasive", "Armor")]
    [InlineData("Forehanded", "Initiative")]
    [InlineData("Brawler", "Melee")]
    [InlineData("HeavyHanded", "MeleeDamage")]
    [InlineData("LightSleeper", "WakeChance")]
    public void AnAspectRaisesItsOwnTotalAndNoOther(string aspect, string total)
    {
        using var game = new Game(18);
        CombatStats hero = game.NewGame("Hero").transform.GetChild(0).GetComponent<CombatStats>();
        Dictionary<string, int> expected = Totals.ToDictionary(t => t.Key, t => t.Value(hero));
        // The expected totals are the current ones with only the named total raised by one.
        expected[total] += 1;

        // Reflection calls the static AspectFactory method whose name is the aspect string, for
        // example HeavyHanded.
        hero.AddAttribute((Aspect)typeof(AspectFactory).GetMethod(aspect).Invoke(null, null));

        Assert.Equal(expected, Totals.ToDictionary(t => t.Key, t => t.Value(hero)));
    }

    [Fact]
    public void TheAsleepConditionLowersArmorByFiveUntilEveryCopyIsRemoved()
    {
        using var game = new Game(19);
        CombatStats hero = game.NewGame("Hero").transform.GetChild(0).GetComponent<CombatStats>();
        int armor = hero.TotalArmorMod;

        hero.AddCondition(AspectFactory.CreateAsleepCondition());
        hero.AddCondition(AspectFactory.CreateAsleepCondition());
        Assert.True(hero.HasCondition("Asleep"));
        // Each Asleep copy takes 5 off armor, so two copies take off 10.
        Assert.Equal(armor - 10, hero.TotalArmorMod);

        // One call to RemoveCondition clears every copy.
        hero.RemoveCondition("Asleep");
        Assert.False(hero.HasCondition("Asleep"));
        Assert.Equal(armor, hero.TotalArmorMod);
    }

    [Fact]
    public void ACharacterSurvivesTheSaveDataRoundTrip()
    {
        using var game = new Game(20);
        CombatStats hero = game.NewGame("Hero").transform.GetChild(0).GetComponent<CombatStats>();
        (hero.BaseHitPoints, hero.BaseHD, hero.HdSize, hero.BaseHpMod, hero.BaseInitiative) = (11, 2, 6, 1, 2);
        (hero.BaseMelee, hero.BaseMeleeDamage, hero.BaseArmor, hero.BaseSpeed, hero.AccumulatedWounds) = (3, 1, 2, 2, 4);
        hero.AddCondition(AspectFactory.CreateAsleepCondition());
        var saved = new CharacterSaveData();
        saved.Serialize(hero.gameObject);
        string json = JsonConvert.SerializeObject(saved);

        // The copy is a fresh instance of the character blueprint, into which the saved JSON is
        // loaded.
        GameObject copy = UnityEngine.Object.Instantiate(Game.Find<GameSave>("GameManager").CharacterBp);
        JsonConvert.DeserializeObject<CharacterSaveData>(json).Deserialize(copy);

        var resaved = new CharacterSaveData();
        resaved.Serialize(copy);
        // Serializing the copy again must give the same JSON, so every saved field made the round
        // trip.
        Assert.Equal(json, JsonConvert.SerializeObject(resaved));
        CombatStats loaded = copy.GetComponent<CombatStats>();
        Assert.Equal(Totals.ToDictionary(t => t.Key, t => t.Value(hero)), Totals.ToDictionary(t => t.Key, t => t.Value(loaded)));
        Assert.Equal(4, loaded.AccumulatedWounds);
    }

    /// <summary>
    /// Field, Turns and Mobs look their objects up on every access, so they follow the scene as it
    /// changes.
    /// </summary>
    private static CombatHexGridFactory Field => Game.Find<CombatHexGridFactory>("CombatGrid");

    private static InitiativeTracker Turns => Game.Find<InitiativeTracker>("CombatGrid");

    private static Transform Mobs => Game.Find<Transform>("CombatMobs");

    /// <summary>
    /// A component's tile is read from its world position on the battlefield grid.
    /// </summary>
    private static Vector2Int Tile(Component c) => Field.GetTileCoordsAtPosition(c.transform.position);

    /// <summary>
    /// The key name is built from the direction's enum value.
    /// </summary>
    private static string Key(MoveDirection direction) => "Keypad" + (int)direction;

    private static GameObject SpawnNorthOfParty(Game game, string encounter)
    {
        // The encounter cell is the hex directly north of the party's board position.
        Vector2Int cell = WorldPlayerMover.GetAdjacentHexCoordinates(game.Party.GetComponent<WorldPlayerMover>().CurrentBoardCoord, MoveDirection.North);
        Vector3 position = Game.Find<WorldFactory>("WorldGrid").GetWorldPosOfTile(cell);
        Game.Find<WorldEncounterSpawner>("EncounterSpawner").SpawnSerializedEncoutner(new EncounterSaveData { BoardCoord = cell, EncounterName = encounter, WorldPosition = position });
        // The spawned encounter is taken to be the last child of WorldMobs.
        return Game.Find<Transform>("WorldMobs").Cast<Transform>().Last().gameObject;
    }

    /// <summary>
    /// It is internal so that CharacterTests can reuse it.
    /// </summary>
    internal static CombatPlayerMover StartCombat(Game game) => StartCombat(game, out _);

    /// <summary>A new game whose party walks north into a skeleton band placed next to it.</summary>
    private static CombatPlayerMover StartCombat(Game game, out GameObject encounter)
    {
        game.NewGame("Hero");
        return EnterCombat(game, out encounter);
    }

    private static CombatPlayerMover EnterCombat(Game game) => EnterCombat(game, out _);

    private static CombatPlayerMover EnterCombat(Game game, out GameObject encounter)
    {
        encounter = SpawnNorthOfParty(game, "Skeletons");
        game.Play("Keypad8");
        // The loop plays up to 120 frames for the battlefield to come up; the assertion fails if
        // it never does.
        for (int frame = 0; frame < 120 && !Field.gameObject.activeSelf; frame++)
        {
            game.Frames(1);
        }
        Assert.True(Field.gameObject.activeSelf);
        // The hero's mover is found by the object name given in NewGame.
        return Game.Find<CombatPlayerMover>("Hero");
    }

    internal static void UntilHeroTurn(Game game)
    {
        // The loop stops after 600 frames or when combat ends, so callers check Field before
        // acting.
        for (int frame = 0; frame < 600 && Field.gameObject.activeSelf && !Turns.IsPlayerTurn; frame++)
        {
            game.Frames(1);
        }
    }

    /// <summary>Presses the key and plays on until the turn it takes is over.</summary>
    private static void Act(Game game, string key)
    {
        // The turn count is taken before the key press, so FinishTurn can wait for it to move.
        int turns = Turns.TurnsComplete;
        game.Play(key);
        FinishTurn(game, turns);
    }

    private static void FinishTurn(Game game, int turns)
    {
        // Frames are played until TurnsComplete differs from the given count, combat ends, or 300
        // frames pass.
        for (int frame = 0; frame < 300 && Field.gameObject.activeSelf && Turns.TurnsComplete == turns; frame++)
        {
            game.Frames(1);
        }
    }

    /// <summary>
    /// Wait is excluded, so Steps holds only the directions that move.
    /// </summary>
    private static IEnumerable<MoveDirection> Steps => Enum.GetValues<MoveDirection>().Where(d => d != MoveDirection.Wait);

    private static IEnumerable<Vector2Int> Neighbours(Vector2Int tile) => Steps.Select(d => WorldPlayerMover.GetAdjacentHexCoordinates(tile, d));

    /// <summary>
    /// First throws unless the two tiles are neighbours.
    /// </summary>
    private static MoveDirection Toward(Vector2Int from, Vector2Int to) =>
        Steps.First(d => WorldPlayerMover.GetAdjacentHexCoordinates(from, d) == to);

    /// <summary>
    /// A tile is free when it is on the map, holds no obstacle, and neither a mob's stats nor any
    /// mob transform sits on it.
    /// </summary>
    private static bool IsFree(Vector2Int tile, CombatPlayerMover hero) =>
        !Field.IsLocationOffMap(tile)
        && CombatPlayerMover.GetObstacleAtPosition(tile, Game.Find<Transform>("CombatObstacles"), Field) == null
        && CombatPlayerMover.GetStatsForMobAtLocation(tile, hero.transform.parent) == null
        && Mobs.Cast<Transform>().All(m => Tile(m) != tile);

    private static MoveDirection FreeDirection(CombatPlayerMover hero) =>
        Steps.First(d => IsFree(WorldPlayerMover.GetAdjacentHexCoordinates(Tile(hero), d), hero));

    private static MoveDirection StepTowardSouthEdge(CombatPlayerMover hero)
    {
        // South is tried first, then the two southern diagonals; an off-map tile also qualifies,
        // because stepping off the edge is how the hero flees.
        foreach (MoveDirection direction in new[] { MoveDirection.South, MoveDirection.SouthWest, MoveDirection.SouthEast })
        {
            Vector2Int tile = WorldPlayerMover.GetAdjacentHexCoordinates(Tile(hero), direction);
            if (Field.IsLocationOffMap(tile) || IsFree(tile, hero)) return direction;
        }
        // If all three directions are blocked, the hero waits this turn.
        return MoveDirection.Wait;
    }

    /// <summary>The hero waits out its turns until a mob stands next to it; null if the combat ends first.</summary>
    private static CombatStats WaitForAdjacentMob(Game game, CombatPlayerMover hero)
    {
        // The hero waits out up to 50 turns.
        for (int turn = 0; turn < 50; turn++)
        {
            UntilHeroTurn(game);
            if (!Field.gameObject.activeSelf) return null;
            // Only active objects with a CombatMobMover whose tile neighbours the hero's are
            // counted.
            Transform mob = Mobs.Cast<Transform>().FirstOrDefault(m => m.gameObject.activeSelf && m.GetComponent<CombatMobMover>() != null
                && Neighbours(Tile(hero)).Contains(Tile(m)));
            if (mob != null) return mob.GetComponent<CombatStats>();
            Act(game, "Keypad5");
        }
        return null;
    }

    private static void Deploy(string kind, Vector2Int tile, string name = "Obstacle0")
    {
        // An existing scene obstacle is reused by name, and Obstacle0 is the default.
        ObstacleProperties obstacle = Game.Find<ObstacleProperties>(name);
        if (kind == "Boulder") obstacle.DeployAsBoulder(BiomeType.Plains);
        if (kind == "Cactus") obstacle.DeployAsCactus(BiomeType.Plains);
        if (kind == "Rough") obstacle.DeployAsRough(BiomeType.Plains);
        obstacle.gameObject.SetActive(true);
        // The position is set after activation, placing the obstacle on the given tile.
        obstacle.transform.position = Field.GetWorldPosOfTile(tile);
    }

    /// <summary>The hero steps toward the south edge on its turns until it walks off the battlefield.</summary>
    private static void Flee(Game game, CombatPlayerMover hero)
    {
        // Up to 30 hero turns are played, stopping once the battlefield is gone.
        for (int turn = 0; turn < 30 && Field.gameObject.activeSelf; turn++)
        {
            UntilHeroTurn(game);
            Act(game, Key(StepTowardSouthEdge(hero)));
        }
        // One more frame lets the return to the world map finish.
        game.Frames(1);
    }
}
