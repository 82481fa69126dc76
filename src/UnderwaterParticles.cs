/*
 * Detaches itself from its parent, then once a second moves to the camera's position, with the
 * height capped at 22, so above that height it stays at y 22 directly below the camera.
 */
using UnityEngine;

public class UnderwaterParticles : MonoBehaviour
{
    private void Start()
    {
        transform.SetParent(null);
        InvokeRepeating("CS", 1, 1);
    }

    void CS()
    {
        if (RPGCamera.code.transform.position.y < 22)
        {
            transform.position = RPGCamera.code.transform.position;
        }
        else
        {
            transform.position = new Vector3(RPGCamera.code.transform.position.x, 22, RPGCamera.code.transform.position.z);
        }
    }
}
