/*
 * While StartGarge is set, turns the flag every frame to face the scene wind's forward direction,
 * using the rod's up axis as its up.
 */
using Fusion;
using UnityEngine;

public class WindIndicater : MonoBehaviour
{
    public Transform Rod;
    public Transform Flag;

    public bool StartGarge;

    private void Update()
    {
        if (StartGarge)
        {
            Flag.rotation = Quaternion.LookRotation(WorldScene.code.Wind.forward, Rod.up);
        }
    }
}
