/*
 * Starts a default Game, begins a new game named Hero, and checks that the party stands on a
 * walkable cell, that its first child carries the name, that nine chunks of tiles are drawn, and
 * that the view centres on P.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewGameFromTheMainMenuPutsTheNamedPartyOnAWalkableCellOfTheDrawnWorld()
    {
        using var game = new Game();
        GameObject party = game.NewGame("Hero");

        WorldFactory world = Game.Find<WorldFactory>("WorldGrid");
        Vector2Int cell = party.GetComponent<WorldPlayerMover>().CurrentBoardCoord;
        Assert.True(world.GetCellDataAtBoardCoord(cell).IsWalkable());
        Assert.Equal("Hero", party.transform.GetChild(0).name);
        Assert.Equal(9 * Chunk.ChunkSize * Chunk.ChunkSize, Game.Find<UnityEngine.Tilemaps.Tilemap>("WorldTilemap").Tiles.Count());
        string[] view = Program.DrawView().Split('\n');
        string middle = view[view.Length / 2];
        // The middle character of the middle row of the drawn view is the party's mark.
        Assert.Equal('P', middle[middle.Length / 2]);
    }
}
