using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one shared world, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    // Row 0 empty at the left, then no two equal neighbours: only left and up can move, and after
    // left any new tile in the top right corner leaves no move.
    static readonly int[] lastMoveLeft = { 0, 3, 4, 5, 6, 7, 8, 9, 3, 4, 5, 6, 7, 8, 9, 10 };

    /// <summary>
    /// A saved game as SaveGame writes it: the score, then the powers row by row, the rest empty.
    /// </summary>
    static string Saved(int score, params int[] powers) =>
        score + " " + string.Concat(powers.Concat(Enumerable.Repeat(0, 16 - powers.Length)).Select(p => p + " "));

    /// <summary>
    /// Starts the game as the program does, from a saved game ("" for none) and a best score.
    /// </summary>
    static void Open(string last, int best = 0)
    {
        // Both values are written before Program.Open builds the scene, so the new game starts
        // from them.
        PlayerPrefs.SetString("Last", last);
        PlayerPrefs.SetInt("MaxScore", best);
        Program.Open();
    }

    /// <summary>
    /// Index i is row i / 4, column i % 4, so index 6 is row 1, column 2; a power p stands for a
    /// tile of 2^p and 0 for an empty cell.
    /// </summary>
    static int[] Board() => Enumerable.Range(0, 16).Select(i => GameManager.instance.GetPower(i / 4, i % 4)).ToArray();

    static int Tiles() => Board().Count(p => p > 0);

    static Vector3 Cell(int r, int c) => GameManager.instance.GridToWorldPosition(r, c);

    [Fact]
    public void StartPlacesTwoTilesWithScoreZeroAndTheSavedBest()
    {
        Open("", best: 50);
        int[] tiles = Board().Where(p => p > 0).ToArray();
        Assert.Equal(2, tiles.Length);
        // Powers 1 and 2, so each starting tile is a 2 or a 4.
        Assert.All(tiles, p => Assert.InRange(p, 1, 2));
        Assert.Equal(0, GameManager.instance.score);
        Assert.EndsWith("score 0  best 50", Program.Screen());
    }

    [Fact]
    public void SwipeSlidesMergesEachTileOnceScoresSpawnsAndSaves()
    {
        // Row 0 holds 2, 2, 4. Moving left merges the 2s into a 4 at cell 0 and slides the 4 to
        // cell 1, and the new 4 does not merge again with it. The score rises by the merged value,
        // 4, and one new tile appears, giving 3 tiles.
        Open(Saved(0, 1, 1, 2));
        Program.Run("drag -100 0");
        Assert.Equal(new[] { 2, 2 }, Board().Take(2));
        Assert.Equal(3, Tiles());
        Assert.Equal(4, GameManager.instance.score);
        // The save begins with the score, 4, then the powers 2 and 2.
        Assert.StartsWith("4 2 2 ", PlayerPrefs.GetString("Last", ""));
        Assert.StartsWith("     4     4", Program.Screen());
    }

    /// <summary>
    /// The data show that button 8 moves up, 9 right, 10 down and 11 left. For example, on button 9
    /// the 2s at cells 5 and 6 merge at cell 7 and the 2 at cell 9 slides to 11.
    /// </summary>
    [Theory]
    [InlineData("Joystick1Button8", 1, 2)]
    [InlineData("Joystick1Button9", 7, 11)]
    [InlineData("Joystick1Button10", 13, 14)]
    [InlineData("Joystick1Button11", 4, 8)]
    public void GamepadButtonsMoveAndMerge(string key, int merged, int slid)
    {
        // Tiles of 2 at cells 5, 6 and 9: one pair merges in each direction, the third tile slides.
        Open(Saved(0, 0, 0, 0, 0, 0, 1, 1, 0, 0, 1));
        Program.Run("key " + key);
        Assert.Equal(2, Board()[merged]);
        Assert.Equal(1, Board()[slid]);
        Assert.Equal(4, GameManager.instance.score);
    }

    [Fact]
    public void BestRisesAsSoonAsTheScorePassesItAndSurvivesARestart()
    {
        // Merging two 2s scores 4, which passes the best of 2, so the best is raised and stored
        // under MaxScore. Clearing Last before the restart then gives a fresh game that keeps best
        // 4.
        Open(Saved(0, 1, 1), best: 2);
        Program.Run("drag -100 0");
        Assert.EndsWith("score 4  best 4", Program.Screen());
        Assert.Equal(4, PlayerPrefs.GetInt("MaxScore", 0));
        PlayerPrefs.SetString("Last", "");
        Program.Open();
        Assert.EndsWith("score 0  best 4", Program.Screen());
    }

    [Fact]
    public void UndoPutsBackTheBoardAndScoreAndSavesThem()
    {
        Open(Saved(0, 1, 1), best: 100);
        Program.Run("drag -100 0");
        Assert.EndsWith("score 4  best 100", Program.Screen());
        Program.Run("undo");
        // Undo saves the earlier state exactly, with score 0 and two 2s, as Saved writes it.
        Assert.Equal(Saved(0, 1, 1), PlayerPrefs.GetString("Last", ""));
        Assert.Equal("     2     2     .     .\n" + string.Concat(Enumerable.Repeat("     .     .     .     .\n", 3)) + "score 0  best 100", Program.Screen());
    }

    [Fact]
    public void StartingAgainResumesTheSavedGame()
    {
        Open(Saved(0, 1, 1));
        Program.Run("drag -100 0");
        string screen = Program.Screen();
        // Last still holds the game after the move, so the restart shows the same board, new tile
        // included.
        Program.Open();
        Assert.Equal(screen, Program.Screen());
        Assert.Equal(4, GameManager.instance.score);
    }

    [Fact]
    public void NewGameStartsOverAndKeepsTheBest()
    {
        Open(Saved(20, 1, 2, 3), best: 20);
        Program.Run("new");
        Assert.Equal(2, Tiles());
        Assert.Equal(0, GameManager.instance.score);
        Assert.EndsWith("score 0  best 20", Program.Screen());
        // The default "x" tells an empty save apart from a missing key.
        Assert.Equal("", PlayerPrefs.GetString("Last", "x"));
    }

    [Fact]
    public void GameOverPanelFadesInOverASecondAndClearsTheSave()
    {
        // The only move left fills the board and leaves no further move. The loop counts frames
        // until the panel is fully shown; with 60 frames a second, 55 to 65 frames is about one
        // second.
        Open(Saved(0, lastMoveLeft));
        Assert.DoesNotContain("game over", Program.Screen());
        Program.Drag(-100, 0);
        int frames = 0;
        do
        {
            Engine.Frame();
            frames++;
        }
        while (UIManager.instance.gameOverPanel.alpha < 1f);
        Assert.InRange(frames, 55, 65);
        Assert.EndsWith("game over (alpha 1.00)", Program.Screen());
        Assert.Equal("", PlayerPrefs.GetString("Last", "x"));
    }

    [Fact]
    public void TilesSlideToTheirCellGrowFromHalfAndPopOnMerge()
    {
        // Row 0: 2 at cells 1 and 3 merge at cell 0; row 1: 8 at cell 3 slides to cell 0.
        Open(Saved(0, 0, 1, 0, 1, 0, 0, 0, 3));
        Program.Drag(-100, 0);
        // After the release frame and one more frame, the tiles are still animating, so their
        // positions and scales are between start and end.
        Engine.Frame();
        GameObject[] tiles = Engine.objects.Where(o => o.GetComponent<SpriteRenderer>()?.sprite != null).ToArray();
        GameObject merged = tiles.Single(o => o.transform.position == Cell(0, 0));
        GameObject moved = tiles.Single(o => o.GetComponent<SpriteRenderer>().sprite.name == "8");
        GameObject spawned = tiles.Except(new[] { merged, moved }).Single();
        Assert.NotEqual(Cell(1, 0), moved.transform.position);
        // The new tile starts at half size and has grown for only a frame.
        Assert.InRange(spawned.transform.localScale.x, 0.5f, 0.6f);
        float largest = 0f;
        while (Engine.coroutines.Count > 0)
        {
            Engine.Frame();
            largest = Math.Max(largest, merged.transform.localScale.x);
        }
        // The merged tile swells to 1.25 and then shrinks back to 1.
        Assert.Equal(1.25f, largest);
        Assert.Equal(Vector3.one, merged.transform.localScale);
        Assert.Equal(Vector3.one, spawned.transform.localScale);
        Assert.Equal(Cell(1, 0), moved.transform.position);
    }

    [Fact]
    public void ATileMovedAgainBeforeItLandsStopsOnItsNewCell()
    {
        // The 8 slides down to cell 12; one frame later, while it still slides, the 2s beside it
        // merge on a move right and it goes on to cell 13. Each move leaves one cell for the new tile.
        Open(Saved(0, 5, 6, 7, 8, 6, 7, 8, 9, 3, 8, 9, 10, 0, 1, 1, 4));
        // Input is set by hand so that each key lasts exactly one frame and the second move,
        // right, starts while the down slide is still running. The 60 frames after it are then
        // enough for both moves to finish.
        Input.keyDown = KeyCode.Joystick1Button10;
        Engine.Frame();
        Input.keyDown = KeyCode.Joystick1Button9;
        for (int frame = 0; frame < 60; frame++)
        {
            Engine.Frame();
        }
        Assert.Equal(3, Board()[13]);
        Assert.Equal(Cell(3, 1), Engine.objects.Single(o => o.GetComponent<SpriteRenderer>()?.sprite?.name == "8").transform.position);
    }

    [Fact]
    public void FourEqualTilesMergeIntoTwo()
    {
        // Four 2s moving right merge in pairs, giving a 4 at cell 2 and a 4 at cell 3, not one 8.
        // The score is 4 + 4 = 8.
        Open(Saved(0, 1, 1, 1, 1));
        Program.Run("drag 100 0");
        Assert.Equal(new[] { 2, 2 }, Board().Skip(2).Take(2));
        Assert.Equal(8, GameManager.instance.score);
    }

    /// <summary>
    /// A single 2 sits at cell 5 (row 1, column 1). dx 100 moves it right to 7, and dy -100 moves
    /// it down to 13. A drag of -70, 70 is a tie, which counts as up, to cell 1. A drag of 40, 40
    /// counts as a tap, and a 2 at cell 4 cannot move left. A move adds a tile, giving 2 tiles; a
    /// tap or a blocked drag leaves just 1.
    /// </summary>
    [Theory]
    [InlineData(5, 100, 0, 7, 2)]
    [InlineData(5, 0, -100, 13, 2)]
    [InlineData(5, -70, 70, 1, 2)]
    [InlineData(5, 40, 40, 5, 1)]
    [InlineData(4, -100, 0, 4, 1)]
    public void LargerAxisDecidesTiesAreVerticalAndTapsOrBlockedSwipesChangeNothing(int from, float dx, float dy, int to, int tiles)
    {
        int[] powers = new int[16];
        powers[from] = 1;
        Open(Saved(0, powers));
        Program.Run("drag " + dx + " " + dy);
        Assert.Equal(1, Board()[to]);
        Assert.Equal(tiles, Tiles());
    }

    [Fact]
    public void UndoBeforeAnyMoveDoesNothing()
    {
        // There is no earlier state yet, so the board and the score of 4 stay.
        Open(Saved(4, 1, 2));
        Program.Run("undo");
        Assert.Equal(new[] { 1, 2 }, Board().Take(2));
        Assert.Equal(2, Tiles());
        Assert.Equal(4, GameManager.instance.score);
    }

    [Fact]
    public void GameOverIsShownAgainWhenTheMovesRunOutAfterAnUndo()
    {
        Open(Saved(0, lastMoveLeft));
        Program.Run("drag -100 0");
        Program.Run("undo");
        // Repeating the last move after the undo slides the 8 at cell 1 to cell 0 and ends the
        // game again. One frame later the panel is fading in once more, with alpha still below 1.
        Program.Drag(-100, 0);
        Engine.Frame();
        Assert.Equal(3, Board()[0]);
        Assert.True(UIManager.instance.gameOverPanel.alpha < 1f);
        Assert.Equal("", PlayerPrefs.GetString("Last", "x"));
    }
}
