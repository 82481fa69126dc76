/*
 * Reports burning only while an assigned Fire object exists and is active.
 */
using UnityEngine;

public class FireSource : MonoBehaviour
{
    public GameObject Fire;
    public float WorkDistance;
    public bool IsBurning()
    {
        return Fire && Fire.activeSelf;
    }
}
