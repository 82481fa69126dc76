/*
 * Moves the object along its own forward axis at speed units per second.
 */
using UnityEngine;

public class SimpleProjectile : MonoBehaviour
{
    Transform mytransform;

    public float speed = 10f;


    private void Awake()
    {
        mytransform = transform;
    }

    void Update()
    {
        mytransform.Translate(Vector3.forward * speed * Time.deltaTime);
    }
}
