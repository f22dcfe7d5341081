/*
 * Runs a sliding-tile merge game on a size-by-size grid of CellData. Start builds the grid and
 * then either restores the board saved in PlayerPrefs under "Last" or places two random tiles.
 * Each frame, Update turns a mouse swipe or a joystick button into one direction. When that
 * direction can change the board, it runs a fixed sequence: snapshot for undo, slide and merge,
 * spawn a tile, persist, check for game over. Revoke rolls the board and score back to the last
 * snapshot, and a power of 0 is read as an empty cell when restoring.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other objects can reach it from their Start onward; a second GameManager
    /// would overwrite it.
    /// </summary>
    public static GameManager instance;
    public GameObject cellPrefab;

    public Sprite[] sprites;

    /// <summary>
    /// Indexed [row, column], and GridToWorldPosition puts row 0 at the top. It is allocated in
    /// Start from size, so size must be set before Start and must not change after.
    /// </summary>
    private CellData[,] cells;
    private RevokeData revoke;
    private Vector3 startPos, endPos;
    private bool gameOver = false;
    private enum Direction {none,up,down,left,right}
    /// <summary>
    /// Set when a swipe finishes and reset to none at the end of every Update, so one swipe
    /// triggers at most one move.
    /// </summary>
    private Direction direction = Direction.none;

    public int score { get; set; }
    public int size = 4;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        revoke = new RevokeData();
        cells = new CellData[size,size];
        for (int i = 0; i < size; i++)
        {
            for (int j = 0; j < size; j++)
            {
                cells[i,j] = new CellData(GridToWorldPosition(i, j));
            }
        }
        // The string is empty when nothing was ever saved or when CheckForFinish cleared it;
        // either way a fresh game starts.
        string str = PlayerPrefs.GetString("Last", string.Empty);
        if (str.Length == 0)
        {
            RandomSpawn();
            RandomSpawn();
        }
        else
        {
            //Parse data
            ParseData(str);
        }
    }

    /// <summary>
    /// Reads the SaveGame format: the score, then one power per cell in the row-major order that
    /// foreach over a 2D array follows. The trailing space yields an extra empty token that is
    /// never read. Fewer than size*size+1 tokens, or a token that is not a number, throws.
    /// </summary>
    private void ParseData(string str)
    {
        //Parse score
        string[] tmp = str.Split(' ');
        score = int.Parse(tmp[0]);
        //Parse cell
        int index = 1;
        foreach(var cell in cells)
        {
            int value = int.Parse(tmp[index++]);
            if(value>=1)
            {
                cell.Spawn(value, cellPrefab);
            }
        }
    }

    public int GetPower(int i,int j)
    {
        return cells[i, j].power;
    }

    public void RandomSpawn()
    {
        List<CellData> list = new List<CellData>();
        foreach(var cell in cells)
        {
            // Clearing merged here, after every move, lets each tile merge again on the next move.
            cell.merged = false;
            if(cell.empty)
            {
                list.Add(cell);
            }
        }
        if(list.Count==0)
        {
            return;
        }
        CellData c = list[Random.Range(0, list.Count)];
        // Integer Random.Range excludes its max, so the roll is 0..4: power 2 one time in five,
        // otherwise power 1.
        c.Spawn(Random.Range(0,5)==0?2:1, cellPrefab);
    }

    public bool CanMerge(CellData a,CellData b)
    {
        // Both cells must be occupied, have equal power, and neither may have merged already this
        // move.
        return !(a.empty || b.empty || a.power != b.power || a.merged || b.merged);
    }

    public void Merge(CellData spw,CellData des)
    {
        if (!CanMerge(spw, des))
        {
            return;
        }
        // The result is one power higher, and the score gains the resulting cell's value.
        int power = spw.power+1;
        des.Remove();
        spw.Remove();
        spw.Merge(power, cellPrefab);
        score += spw.value;
    }

    /// <summary>
    /// Scans each row from the wall side, so tiles nearer the wall settle first. Each tile slides
    /// to the farthest empty cell, then tries to merge into its wall-side neighbour, which keeps
    /// the result. Trace [1,1,2,2]: c=1 merges into column 0 (power 2, merged). c=2 slides to
    /// column 1 but can't merge with the merged tile. c=3 slides to column 2 and merges into column
    /// 1, giving [2,3,0,0].
    /// </summary>
    public void MoveLeft()
    {
        for(int r=0;r<size;r++)
        {
            for(int c=1;c<size;c++)
            {
                if(cells[r,c].empty)
                {
                    continue;
                }
                int idx = c;
                while(idx-1>=0 && cells[r,idx-1].empty)
                {
                    idx--;
                }
                if(idx!=c)
                {
                    cells[r,idx].CopySwap(cells[r,c]);
                }
                if(idx-1>=0)
                {
                    Merge(cells[r, idx-1], cells[r, idx]);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of MoveLeft: columns run from size-2 down, so tiles nearest the right wall are
    /// handled first.
    /// </summary>
    public void MoveRight()
    {
        for (int r = 0; r < size; r++)
        {
            for (int c = size-2; c >=0 ; c--)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                int idx = c;
                while (idx + 1 < size && cells[r, idx + 1].empty)
                {
                    idx++;
                }
                if (idx != c)
                {
                    cells[r, idx].CopySwap(cells[r, c]);
                }
                if (idx + 1 < size)
                {
                    Merge(cells[r, idx + 1], cells[r, idx]);
                }
            }
        }
    }

    /// <summary>
    /// Same as MoveLeft along columns: rows run from 1 upward, with row 0 as the wall.
    /// </summary>
    public void MoveUp()
    {
        for (int c = 0; c < size; c++)
        {
            for (int r = 1; r < size; r++)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                int idx = r;
                while (idx - 1 >= 0 && cells[idx-1, c].empty)
                {
                    idx--;
                }
                if (idx != r)
                {
                    cells[idx, c].CopySwap(cells[r, c]);
                }
                if (idx - 1 >= 0)
                {
                    Merge(cells[idx-1, c], cells[idx, c]);
                }
            }
        }
    }

    /// <summary>
    /// Rows run from size-2 down, so tiles nearest the bottom settle first.
    /// </summary>
    public void MoveDown()
    {
        for (int c = 0; c < size; c++)
        {
            for (int r = size-2; r>= 0; r--)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                int idx = r;
                while (idx +1 <size && cells[idx+1, c].empty)
                {
                    idx++;
                }
                if (idx != r)
                {
                    cells[idx, c].CopySwap(cells[r, c]);
                }
                if (idx + 1 < size)
                {
                    Merge(cells[idx+1, c], cells[idx, c]);
                }
            }
        }
    }

    /// <summary>
    /// True if any tile has an empty or equal-power neighbour on its left. It ignores merged flags,
    /// which RandomSpawn has already cleared by the time Update calls it.
    /// </summary>
    public bool CanMoveLeft()
    {
        for (int r = 0; r < size; r++)
        {
            for (int c = 1; c < size; c++)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                if (cells[r,c-1].empty || cells[r,c-1].power == cells[r,c].power)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool CanMoveRight()
    {
        for (int r = 0; r < size; r++)
        {
            for (int c = size - 2; c >=0; c--)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                if (cells[r, c + 1].empty || cells[r, c + 1].power == cells[r, c].power)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool CanMoveUp()
    {
        for (int c = 0; c < size; c++)
        {
            for (int r = 1; r < size; r++)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                if (cells[r-1, c].empty || cells[r-1, c].power == cells[r, c].power)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool CanMoveDown()
    {
        for (int c = 0; c < size; c++)
        {
            for (int r = size-2; r >=0; r--)
            {
                if (cells[r, c].empty)
                {
                    continue;
                }
                if (cells[r + 1, c].empty || cells[r + 1, c].power == cells[r, c].power)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public Vector2 GridToWorldPosition(int r,int c)
    {
        // Cells are 1.5 units apart. For size 4, columns 0..3 map to x -2.25..2.25 and row 0 sits
        // at y 2.25, centring the grid on the origin.
        return new Vector2(-2.25f+1.5f*c,2.25f-1.5f*r);
    }

    public void SaveData()
    {
        // Called before each move in Update, so Revoke returns to the board as it was before that
        // move.
        revoke.Save();
    }

    public void SaveGame()
    {
        // The score, then each cell's power, space-separated in row-major order. Size 4 gives 17
        // numbers and a trailing space; ParseData reads this back.
        string str = score + " ";
        foreach (var cell in cells)
        {
            str += cell.power + " ";
        }
        PlayerPrefs.SetString("Last", str);
    }

    public void Revoke()
    {
        // Returns early when the snapshot reports nothing saved.
        if(!revoke.saved)
        {
            return;
        }
        //Revoke score
        score = revoke.score;
        // The restored board had a move, so running out of moves again ends the game again.
        gameOver = false;
        for(int r=0;r<size;r++)
        {
            for(int c=0;c<size;c++)
            {
                // Every cell is cleared first, so cells that were empty in the snapshot end up
                // empty.
                cells[r, c].Remove();
                if (revoke.grids[r, c] > 0)
                {
                    cells[r, c].Spawn(revoke.grids[r, c],cellPrefab);
                }
            }
        }
        // Persists the restored board, so a restart resumes from it and not from the undone one.
        SaveGame();
    }

    public void CheckForFinish()
    {
        if(gameOver)
        {
            return;
        }
        // Uses the same CanMove checks that Update uses to gate moves.
        bool finish = !(CanMoveDown() || CanMoveUp() || CanMoveLeft() || CanMoveRight());
        if(!finish)
        {
            return;
        }
        UIManager.instance.GameOver();
        // Clearing the save makes the next Start begin a new game.
        PlayerPrefs.SetString("Last", string.Empty);
        // Set so the game-over screen is shown only once, until Revoke clears it.
        gameOver = true;
    }

    private void Update()
    {
        // The press records the start point, and the release measures the swipe.
        if(Input.GetMouseButtonDown(0))
        {
            startPos = Input.mousePosition;
        }
        else if(Input.GetMouseButtonUp(0))
        {
            endPos = Input.mousePosition;
            Vector3 dis = endPos - startPos;
            // Mouse positions are in pixels, so a release less than 60 pixels away counts as a tap
            // and is ignored.
            if(dis.magnitude<60f)
            {
                return;
            }
            // The larger axis wins, and an exact tie counts as vertical. Screen y grows upward, so
            // positive y means up.
            if(Mathf.Abs(dis.x)>Mathf.Abs(dis.y))
            {
                if(dis.x<0f)
                {
                    direction = Direction.left;
                }
                else
                {
                    direction = Direction.right;
                }
            }
            else
            {
                if(dis.y>0f)
                {
                    direction = Direction.up;
                }
                else
                {
                    direction = Direction.down;
                }
            }
        }

        // Each branch requires the move to change the board, so a blocked direction takes no
        // snapshot and spawns no tile. The order matters: snapshot, move, spawn (which also clears
        // merged flags), save, then the game-over check on the new board. Joystick buttons 11, 9,
        // 8 and 10 give left, right, up and down.
        if ((direction == Direction.left || Input.GetKeyDown(KeyCode.Joystick1Button11)) && CanMoveLeft())
        {
            SaveData();
            MoveLeft();
            RandomSpawn();
            SaveGame();
            CheckForFinish();
        }
        else if ((direction == Direction.right || Input.GetKeyDown(KeyCode.Joystick1Button9)) && CanMoveRight())
        {
            SaveData();
            MoveRight();
            RandomSpawn();
            SaveGame();
            CheckForFinish();
        }
        else if ((direction == Direction.up || Input.GetKeyDown(KeyCode.Joystick1Button8)) && CanMoveUp())
        {
            SaveData();
            MoveUp();
            RandomSpawn();
            SaveGame();
            CheckForFinish();
        }
        else if ((direction == Direction.down || Input.GetKeyDown(KeyCode.Joystick1Button10)) && CanMoveDown())
        {
            SaveData();
            MoveDown();
            RandomSpawn();
            SaveGame();
            CheckForFinish();
        }
        direction = Direction.none;
    }
}
