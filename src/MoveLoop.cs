/*
 * On the Fusion peer holding state authority, moves the object along its right axis at one unit
 * per second, reversing every three seconds.
 */
using Fusion;
using UnityEngine;

public class MoveLoop : MonoBehaviour
{
    public int gargeValue;
    private float timer;
    private NetworkObject networkObject;

    void Awake()
    {
        gargeValue = 1;
        networkObject = GetComponent<NetworkObject>();
    }

    void Update()
    {
        if (networkObject && networkObject.IsValid && networkObject.HasStateAuthority)
        {
            timer += Time.deltaTime;
            if (timer > 3)
            {
                timer = 0;
                // Flipping between 1 and -1 reverses direction; because the axis is normalized,
                // the speed is one unit per second.
                gargeValue = -gargeValue;
            }
            transform.Translate(transform.right.normalized * gargeValue * Time.deltaTime, Space.World);
        }
    }
}
