/*
 * Pressing Space hides every child, then after startTime reveals them one at a time each interval
 * in hierarchy order. With hidePrevious set, all children are hidden before each reveal, so only
 * the newest one shows.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinematicHideShowObject : MonoBehaviour
{
    public List<GameObject> objects = new List<GameObject>();
    private int curindex;
    public float interval = 0.05f;
    public float startTime = 2.0f;
    public bool hidePrevious;

    private void Start()
    {
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            objects.Clear();
            foreach (Transform child in transform)
            {
                objects.Add(child.gameObject);
                child.gameObject.SetActive(false);
            }
            curindex = 0;

            // Cancelling first makes a second press restart the sequence instead of running two
            // timers.
            CancelInvoke("CS");
            InvokeRepeating("CS", startTime, interval);
        }
    }

    private void CS()
    {
        if (curindex >= objects.Count) return;

        if (hidePrevious)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        objects[curindex].SetActive(true);
        curindex++;
    }
}
