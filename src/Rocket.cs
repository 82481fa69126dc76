/*
 * Each frame while a Rigidbody exists, pushes it along the object's forward axis with engineForce.
 */
using UnityEngine;

public class Rocket : MonoBehaviour
{
    public Rigidbody rigid;
    public int engineForce;

    public void Start()
    {
        rigid = GetComponent<Rigidbody>();
    }
    public void Update()
    {
        if(rigid != null)
        rigid.AddForce(transform.forward * engineForce);
    }
}
