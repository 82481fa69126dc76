/*
 * On Start, registers its transform in the world scene's shipWaypoints list.
 */
using UnityEngine;

public class ShipWaypoint : MonoBehaviour
{
    public void Start()
    {
        WorldScene.code.shipWaypoints.AddItem(transform);
    }
}
