/*
 * Checks world generation and travel: biome choice from height, rainfall and temperature, hex
 * neighbours, chunk coordinates, the encounter spawn ring, chunk generation around the player, and
 * how the party and encounter groups move and fight. The unit tests call static helpers directly.
 * The others start a Game and use _onPlains to turn the party's surroundings into plains with no
 * random spawns, then use _pave on single cells to set up each case. The helper properties look up
 * the world grid, its turn tracker and the encounter spawner by name on every read, so they always
 * reach the current Game's objects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// The rows sit on band edges: 0.34 is still sea while 0.35 is land, 0.7 is below the mountains
    /// and 0.71 above them, and 0.85 is peaks; between those, rainfall and temperature pick the
    /// rest.
    /// </summary>
    [Theory]
    [InlineData(0.34f, 0.6f, 0.3f, BiomeType.Sea)]
    [InlineData(0.35f, 0.1f, 0.1f, BiomeType.Tundra)]
    [InlineData(0.7f, 0.25f, 0.6f, BiomeType.Plains)]
    [InlineData(0.71f, 0.6f, 0.3f, BiomeType.Mountains)]
    [InlineData(0.85f, 0.6f, 0.3f, BiomeType.Peaks)]
    [InlineData(0.5f, 0.25f, 0.61f, BiomeType.Desert)]
    [InlineData(0.5f, 0.5f, 0.5f, BiomeType.Forest)]
    [InlineData(0.5f, 0.45f, 0.7f, BiomeType.Plains)]
    [InlineData(0.5f, 0.48f, 0.7f, BiomeType.Swamp)]
    [InlineData(0.5f, 0.75f, 1f, BiomeType.Forest)]
    [InlineData(0.5f, 0.76f, 0f, BiomeType.Swamp)]
    public void HeightDecidesSeaAndMountainsAndBetweenThemRainfallAndTemperatureBands(float height, float rainfall, float temperature, BiomeType expected)
    {
        var cell = new BiomeCellData { Height = height, Rainfall = rainfall, Temperature = temperature };

        Assert.Equal(expected, Chunk.CalcCellBiome(cell));
    }

    /// <summary>
    /// Row parity decides the lean: at (3, 4) the rows above and below use x 2 and 3, and at (3, 5)
    /// they use 3 and 4, while same-row neighbours are x - 1 and x + 1; y = -1 leans like an odd
    /// row.
    /// </summary>
    [Theory]
    [InlineData(3, 4, "2,3 3,3 2,4 4,4 2,5 3,5")]
    [InlineData(3, 5, "3,4 4,4 2,5 4,5 3,6 4,6")]
    [InlineData(3, -1, "3,-2 4,-2 2,-1 4,-1 3,0 4,0")]
    public void ACellsSixNeighboursLeanRightOnOddRowsAndLeftOnEvenRows(int x, int y, string expected)
    {
        IEnumerable<string> neighbours = GameBoard.CalcSurroundingHexCoords(new Vector2Int(x, y)).Select(c => c.x + "," + c.y);

        // Both lists are sorted, so the order CalcSurroundingHexCoords returns does not matter.
        Assert.Equal(expected.Split(' ').OrderBy(c => c), neighbours.OrderBy(c => c));
    }

    /// <summary>
    /// These rows imply chunks 16 cells square: 15 is in chunk 0 and 16 in chunk 1, while -1 and
    /// -16 both fall in chunk -1 and -17 in chunk -2, so division rounds down below zero.
    /// </summary>
    [Theory]
    [InlineData(15, 16, 0, 1)]
    [InlineData(-1, -16, -1, -1)]
    [InlineData(-17, 5, -2, 0)]
    public void ACellBelongsToTheChunkWhoseSquareHoldsItAlsoBelowZero(int x, int y, int chunkX, int chunkY)
    {
        Assert.Equal(new Vector2Int(chunkX, chunkY), GameBoard.CalcChunkCoordFromCellBoardCoord(new Vector2Int(x, y)));
    }

    [Fact]
    public void APointJustBeforeAChunksFirstCellIsFoundOnThatCell()
    {
        using var game = new Game();
        Vector3 first = _world.GetWorldPosOfTile(Vector2Int.zero);

        // A point 0.1 below and left of cell (0, 0)'s world position must still map to that cell
        // rather than to a neighbour below zero.
        Assert.Equal(Vector2Int.zero, _world.GetBoardCoordsFromWorldPos(first - new Vector3(0.1f, 0.1f, 0)));
    }

    [Fact]
    public void EveryCellOfTheSpawnRingLiesOnItsRadius()
    {
        // Distances are rounded, so each ring cell must lie within half a cell of radius 7.
        Assert.All(WorldEncounterSpawner.BresenhamsCircle(Vector2Int.zero, 7), c => Assert.Equal(7, Mathf.RoundToInt(Vector2Int.Distance(Vector2Int.zero, c))));
    }

    [Fact]
    public void PlayerMoveChunkGenerationMakesOnlyTheMissingChunksOfTheBlockAroundThePlayer()
    {
        // A 3 by 3 block around (0, 0) makes 9 chunks, and the block around (1, -1) shares 4 of
        // them, adding 5, for 14 in all.
        var board = new GameBoard();

        Assert.True(board.PlayerMoveChunkGeneration(Vector2Int.zero));
        Assert.False(board.PlayerMoveChunkGeneration(Vector2Int.zero));
        Assert.True(board.PlayerMoveChunkGeneration(new Vector2Int(1, -1)));

        // A distinct count equal to the list count shows that no chunk was made twice.
        Assert.Equal(14, board.ChunkList.Select(c => c.ChunkCoord).Distinct().Count());
        Assert.Equal(14, board.ChunkList.Count);
    }

    [Fact]
    public void AKeypadKeyMovesThePartyToTheNextCellThatWayAndEndsItsTurn()
    {
        using var game = new Game();
        WorldPlayerMover party = _onPlains(game);
        Vector2Int start = party.CurrentBoardCoord;

        game.Play("Keypad8");
        game.Frames(20);

        // Keypad8 raises x by one, the direction the grid treats as north.
        Assert.Equal(new Vector2Int(start.x + 1, start.y), party.CurrentBoardCoord);
        // The transform's y matches the target tile to three decimal places, so the move has
        // finished within 20 frames.
        Assert.Equal(_world.GetWorldPosOfTile(party.CurrentBoardCoord).y, party.transform.position.y, 3);
        Assert.Equal(1, _worldTurns.TurnsComplete);
    }

    [Fact]
    public void AMoveIntoTheSeaIsRefusedAndThePartyStays()
    {
        using var game = new Game();
        WorldPlayerMover party = _onPlains(game);
        Vector2Int start = party.CurrentBoardCoord;
        // Height 0.1 turns the cell north of the party into sea.
        _pave(new Vector2Int(start.x + 1, start.y), 0.1f);

        game.Play("Keypad8");
        game.Frames(20);

        Assert.Equal("Movement is blocked by the Sea.", Game.Messages.Last());
        Assert.Equal(start, party.CurrentBoardCoord);
    }

    [Fact]
    public void TravellingIntoANewChunkGeneratesAndDrawsTheChunksAroundIt()
    {
        using var game = new Game();
        WorldPlayerMover party = _onPlains(game);
        int cellsPerChunk = Chunk.ChunkSize * Chunk.ChunkSize;

        // North is +x: walking north into chunk row 1 needs chunk row 2 around it.
        for (int step = 0; step < 20 && party.CurrentChunkCoord.x < 1; step++)
        {
            // Each step paves the next cell first, since ground beyond the square _onPlains paved
            // is whatever was generated; at most 20 steps are tried.
            _pave(new Vector2Int(party.CurrentBoardCoord.x + 1, party.CurrentBoardCoord.y), 0.5f);
            game.Play("Keypad8");
            game.Frames(20);
        }

        Assert.True(_world.WorldMap.IsChunkExists(new Vector2Int(2, party.CurrentChunkCoord.y)));
        // Still exactly nine chunks of tiles are drawn after the crossing, so the drawn area
        // follows the party.
        Assert.Equal(9 * cellsPerChunk, Game.Find<UnityEngine.Tilemaps.Tilemap>("WorldTilemap").Tiles.Count());
    }

    [Fact]
    public void AfterAPlayerTurnAWanderingGroupCanAppearJustOutOfSight()
    {
        using var game = new Game();
        WorldPlayerMover party = _onPlains(game);
        // SpawnChance 1 makes a spawn certain after the turn.
        _spawner.SpawnChance = 1;

        game.Play("Keypad5");

        WorldMobMover group = Game.Find<Transform>("WorldMobs").Cast<Transform>().Select(t => t.GetComponent<WorldMobMover>()).Single(m => m != null);
        float distance = Vector2Int.Distance(party.CurrentBoardCoord, group.CurrentBoardCoord);
        // The group lands at least the view distance away and at most 32 cells away, so the first
        // letter of its name must be absent from the drawn view.
        Assert.InRange(distance, Game.Find<Fov>("FovTilemap").ViewDistance, 32);
        Assert.DoesNotContain(group.name[0], Program.DrawView());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AGroupNextToThePartyAttacksOnItsTurnAndTheCombatArenaOpens(bool diagonal)
    {
        using var game = new Game();
        WorldPlayerMover party = _onPlains(game);
        // A diagonal neighbour differs by one on both board axes, about 1.41 away.
        Vector2Int next = GameBoard.CalcSurroundingHexCoords(party.CurrentBoardCoord).First(c => (c.x != party.CurrentBoardCoord.x && c.y != party.CurrentBoardCoord.y) == diagonal);
        _spawner.SpawnSerializedEncoutner(new EncounterSaveData { BoardCoord = next, EncounterName = "Goblins", WorldPosition = _world.GetWorldPosOfTile(next) });

        // Keypad5 spends the party's turn in place, which gives the group its turn.
        game.Play("Keypad5");

        Assert.Contains("Goblins attacks!", Game.Messages);
        Assert.True(Game.Find<CombatHexGridFactory>("CombatGrid").gameObject.activeInHierarchy);
        Assert.False(Game.Find<Transform>("World").gameObject.activeInHierarchy);
    }

    [Fact]
    public void AGroupBoxedInBySeaNearThePartyStaysOnItsCellAndReportsIt()
    {
        // With this seed the party starts within a short walk of board (0, 0).
        using var game = new Game(6);
        WorldPlayerMover party = _onPlains(game);
        // The group's cell is three north of the party, and all six of its neighbours become sea,
        // leaving it nowhere to move.
        Vector2Int cell = new Vector2Int(party.CurrentBoardCoord.x + 3, party.CurrentBoardCoord.y);
        GameBoard.CalcSurroundingHexCoords(cell).ForEach(c => _pave(c, 0.1f));
        _spawner.SpawnSerializedEncoutner(new EncounterSaveData { BoardCoord = cell, EncounterName = "Goblins", WorldPosition = _world.GetWorldPosOfTile(cell) });
        WorldMobMover group = Game.Find<WorldMobMover>("Goblins");

        // Three turns in place give the group three chances to try a move.
        game.Play("Keypad5", "Keypad5", "Keypad5");

        Assert.Equal(cell, group.CurrentBoardCoord);
        // Both its coordinate and its map position must stay on the boxed-in cell.
        Assert.Equal(cell, group.GetMapPosition());
    }

    private static WorldFactory _world => Game.Find<WorldFactory>("WorldGrid");

    private static InitiativeTracker _worldTurns => Game.Find<InitiativeTracker>("WorldGrid");

    private static WorldEncounterSpawner _spawner => Game.Find<WorldEncounterSpawner>("EncounterSpawner");

    /// <summary>A new game with the cells around the party made plains, and no wandering groups.</summary>
    private static WorldPlayerMover _onPlains(Game game)
    {
        WorldPlayerMover party = game.NewGame().GetComponent<WorldPlayerMover>();
        // SpawnChance is set to 0 so that no wandering group appears during the test's turns.
        _spawner.SpawnChance = 0;
        // Every cell in the square of radius 8 around the party is paved at height 0.5.
        foreach (Vector2Int cell in GameBoard.CalcSurroundingSquareCoords(party.CurrentBoardCoord, 8))
        {
            _pave(cell, 0.5f);
        }
        return party;
    }

    /// <summary>Sets a generated cell's height, on dry temperate ground: 0.5 is plains, 0.1 sea.</summary>
    private static void _pave(Vector2Int cell, float height)
    {
        // The cell's data object is changed in place and its biome recomputed, so only a cell that
        // already exists can be paved.
        BiomeCellData data = _world.GetCellDataAtBoardCoord(cell);
        (data.Height, data.Rainfall, data.Temperature) = (height, 0.1f, 0.3f);
        data.Biome = Chunk.CalcCellBiome(data);
    }
}
