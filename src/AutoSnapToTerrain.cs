/*
 * Once a second, starting immediately, casts a ray down from 2000 units above the object against
 * one layer mask and moves the object onto the hit point; a miss leaves it in place.
 */
using UnityEngine;

public class AutoSnapToTerrain : MonoBehaviour
{
    // Use this for initialization
    public void Start()
    {
        InvokeRepeating("CS", 0, 1);
    }

    public void CS()
    {
        RaycastHit hitInfo = new RaycastHit();
        Vector3 destination = this.transform.position + new Vector3(0, 2000, 0);
        int mask = 1024;
        if (Physics.Raycast(destination, Vector3.down, out hitInfo, 100000, mask))
        {
            this.transform.position = hitInfo.point;
        }
    }
}
