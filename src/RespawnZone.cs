/*
 * Adds its transform to the world scene's respawn list at Start and fixes its height at 35.
 */
using UnityEngine;

public class RespawnZone : MonoBehaviour
{
    public float range = 50f;

    void Start()
    {
        WorldScene.code.RespawnZones.Add(transform);
        transform.position = new Vector3(transform.position.x, 35, transform.position.z);
    }

    public void OnDrawGizmos()
    {
    }
}
