/*
 * Unit spawn point that, on Start, appends each direct child transform to patrolPoints. Army
 * collects these points and hands one to each spawned Character.
 */
using UnityEngine;
using System.Collections.Generic;
public class UnitSpawnPoint : MonoBehaviour
{
    public int curPatrolPointIndex;
    public bool isStationary;
    public List<Transform> patrolPoints = new List<Transform>();
    public bool isRandomRoaming;

    void Start()
    {
        if (transform.childCount > 0)
        {

            foreach (Transform point in transform)
            {
                patrolPoints.Add(point);
            }
        }
    }
}
