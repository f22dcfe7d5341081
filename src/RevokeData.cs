/*
 * Records the board's tile powers and the score as one undo snapshot. Save copies both from
 * GameManager, and saved reports whether Save has run at least once.
 */
using UnityEngine;

public class RevokeData
{
    public int[,] grids;
    public int score;
    private bool hasSnapshot;
    GameManager manager;

    public RevokeData()
    {
        manager = GameManager.instance;
        grids = new int[manager.size, manager.size];
    }

    public bool saved => hasSnapshot;

    public void Save()
    {
        hasSnapshot = true;
        score = manager.score;

        for (int y = 0; y < manager.size; ++y)
        {
            for (int x = 0; x < manager.size; x++)
            {
                // The snapshot uses the same [y, x] order that GetPower takes.
                grids[y , x] = manager.GetPower(y, x);
            }
        }
    }
}
