/*
 * Eases toward target each frame and destroys itself once target is gone. One frame after Start,
 * it reparents under Global's transform.
 */
using System.Collections;
using UnityEngine;

public class PlayerTracker : MonoBehaviour
{
    public Transform target;
    public void Start() {
        StartCoroutine(Initiate());
    }
    public IEnumerator Initiate() {
        yield return null;
        transform.parent = Global.code.transform;
    }
    public void Update() {
        if (target == null) {
            Destroy(gameObject);
        }
        if (target != null) {
            transform.position = Vector3.Lerp(transform.position, target.position, Time.deltaTime * 3);
        }
    }
}
