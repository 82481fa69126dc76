/*
 * Detaches from its parent on Awake, then copies that parent's position and rotation every frame.
 */
using UnityEngine;
public class BoatUnparent : MonoBehaviour
{
    private Transform parent;
    private void Awake()
    {
        parent = this.transform.parent;
        this.transform.SetParent(null);
    }
    private void Update()
    {
        this.transform.eulerAngles = parent.eulerAngles;
        this.transform.position = parent.position;
    }
}
