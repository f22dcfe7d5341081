/*
 * Holds one board slot: its grid position, the tile's power and value, a merged flag and the
 * tile's GameObject, if any. Create sets the numbers and can instantiate a prefab. Spawn, Merge
 * and CopySwap build on Create and then start the matching CellAnimation effect. Clear only drops
 * the reference, while Remove destroys the object first.
 */
using UnityEngine;

public class CellData
{
    public int power;
    public int value;
    public GameObject cell;
    Vector2 cellPos;

    public CellData(Vector2 pos)
    {
        power = 0;
        cell = null;
        cellPos = pos;
    }

    public Vector2 position => cellPos;

    public bool empty => cell == null;

    public bool merged { get; set; }

    public void Create(int pow, GameObject prefab = null)
    {
        value = 1;
        power = pow;

        // The value is 2 to the power by repeated doubling; pow 3 gives 1, 2, 4, 8.
        for (int i = 0; i < pow; i++)
            value *= 2;

        merged = false;

        // Without a prefab only the numbers change and cell is left as it was, which lets CopySwap
        // reuse another slot's object.
        if (prefab == null)
            return;

        cell = MonoBehaviour.Instantiate(prefab, position, Quaternion.identity);

        if (cell.GetComponent<SpriteRenderer>() == null)
            cell.AddComponent<SpriteRenderer>();

        UpdateCellSprite();
    }

    public void UpdateCellSprite()
    {
        // Sprites are indexed from power 1, so power 1 uses entry 0 and power must be at least 1
        // here.
        cell.GetComponent<SpriteRenderer>().sprite = GameManager.instance.sprites[power - 1];
    }

    public void UpdateCellPosition()
    {
        cell.GetComponent<CellAnimation>().MoveTo(position);
    }

    public void Clear()
    {
        cell = null;
        power = 0;
        value = 0;
    }

    public void Remove()
    {
        MonoBehaviour.Destroy(cell);
        Clear();
    }

    public void Spawn(int pow, GameObject obj)
    {
        Create(pow, obj);
        cell.GetComponent<CellAnimation>().Create();
    }

    public void CopySwap(CellData data)
    {
        // Copying a slot onto itself would end with Clear wiping its own tile.
        if (data == this)
            return;

        // Takes over the other slot's tile: it copies the power, adopts the GameObject, slides it
        // here, then clears the source without destroying the object.
        Create(data.power);
        cell = data.cell;
        UpdateCellSprite();
        UpdateCellPosition();
        data.Clear();
    }

    public void Merge(int pow, GameObject obj)
    {
        Create(pow, obj);
        merged = true;
        cell.GetComponent<CellAnimation>().Merge();
    }
}
