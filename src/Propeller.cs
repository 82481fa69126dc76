/*
 * Spins this object about its local Z axis at speed degrees per second.
 */
using UnityEngine;

public class Propeller : MonoBehaviour
{
    public float speed;

    void Update()
    {
        transform.Rotate(0, 0, speed * Time.deltaTime);
    }
}
