/*
 * Animates a tile's GameObject with coroutines: a slide to a target position, a scale bounce on
 * merge, and a grow-in when it appears. Each step moves a fixed amount per frame scaled by
 * Time.deltaTime. Only the slide keeps a handle, so that a new slide can replace it.
 */
using UnityEngine;

public class CellAnimation : MonoBehaviour
{
    public float moveSpeed = 35f;
    public float mergeSize = 1.25f;
    public float scaleSpeed = 5;       
    public float startSize = .5f;

    public void Scale()
    {
    }

    System.Collections.IEnumerator moving;

    public void MoveTo(Vector3 pos)
    {
        // A slide still running would pull the tile back to its old cell, so it stops first.
        if (moving != null)
            StopCoroutine(moving);
        moving = MoveToCoroutine(pos);
        StartCoroutine(moving);
    }

    System.Collections.IEnumerator MoveToCoroutine(Vector3 pos)
    {
        // Exact equality still ends the loop, because MoveTowards returns the target itself once
        // it is within one step; at moveSpeed 35 and 60 fps a step is about 0.58 units.
        while (transform.position != pos)
        {
            transform.position = Vector3.MoveTowards(transform.position, pos, Time.deltaTime * moveSpeed);
            yield return null;
        }
    }

    public void Merge()
    {
        StartCoroutine(MergeCoroutine());
    }

    System.Collections.IEnumerator MergeCoroutine()
    {
        // Grows to mergeSize, then shrinks back to 1; at scaleSpeed 5 and mergeSize 1.25, each
        // phase lasts about 0.05 s.
        while (transform.localScale.x < mergeSize)
        {
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * mergeSize, Time.deltaTime * scaleSpeed);
            yield return null;
        }
        while (transform.localScale.x > 1f)
        {
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one, Time.deltaTime * scaleSpeed);
            yield return null;
        }
    }

    public void Create()
    {
        StartCoroutine(CreateCoroutine());
    }

    System.Collections.IEnumerator CreateCoroutine()
    {
        // Starts from startSize every time; from 0.5 at scaleSpeed 5, it reaches full size in
        // about 0.1 s.
        transform.localScale = Vector3.one * startSize;
        while (transform.localScale.x < 1)
        {
            transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one, Time.deltaTime * scaleSpeed);
            yield return null;
        }
    }
}
