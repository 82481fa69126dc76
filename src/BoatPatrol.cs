/*
 * On Awake, adds each child transform to waypoints in hierarchy order. In the editor it draws the
 * route as lines, yellow by default, from the object to its first child and then from child to
 * child.
 */
using UnityEngine;

public class BoatPatrol : MonoBehaviour
{
    public Color gizmozColor = Color.yellow;

    public CommonArray waypoints;

    private void Start() { }

    private void Awake()
    {
        foreach (Transform child in transform)
            waypoints.AddItem(child);
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = gizmozColor;
        if (transform.childCount > 0)
        {
            Gizmos.DrawLine(transform.position, transform.GetChild(0).position);
            for (int i = 0; i < transform.childCount; i++)
            {
                if (i < transform.childCount - 1)
                {
                    Gizmos.DrawLine(transform.GetChild(i).position, transform.GetChild(i + 1).position);
                }
            }
        }
    }

}
